/*
 * A column collection contract that finds columns by position, by shell column id or by shell
 * index. Show, Add by id and Insert return the affected RenneBexColumnHeader.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace RenneBex
{
    public interface IRenneBexColumnCollection : ICollection, IEnumerable
    {
        RenneBexColumnHeader Show(SHCOLUMNID pShellColumnId);
        RenneBexColumnHeader Add(SHCOLUMNID pShellColumnId);
        RenneBexColumnHeader Insert(int pIndex, SHCOLUMNID pShellColumnId);
        /// <summary>
        /// Kept for callers using plain ColumnHeader; new code should use the RenneBexColumnHeader
        /// overload.
        /// </summary>
        [Obsolete("Use Add(RenneBexColumnHeader instead")]
        int Add(ColumnHeader pHeader);
        /// <summary>
        /// Both header overloads of Add return an int, not the header that the id-based overloads
        /// return.
        /// </summary>
        int Add(RenneBexColumnHeader pHeader);
        void Remove(RenneBexColumnHeader pHeader);
        void Remove(SHCOLUMNID pShellColumnId);
        void Clear();
        RenneBexColumnHeader this[int index] { get; }
        RenneBexColumnHeader this[SHCOLUMNID pShellColumnId] { get; }
        RenneBexColumnHeader GetColumnByShellIndex(int pShellIndex);
    }
}
