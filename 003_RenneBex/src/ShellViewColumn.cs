/*
 * Wraps one shell view column, identified by its SHCOLUMNID, and passes caption and width reads
 * and writes to the owning ShellViewColumns, which talks to the shell's column manager.
 */
namespace RenneBex
{
    public class ShellViewColumn
    {

        /// <summary>
        /// The caption is fetched from the shell only while the stored name is null or empty, and
        /// is then kept. Setting it updates the stored name and also sends the new name to the
        /// shell.
        /// </summary>
        public string Caption {
            get {
                if (string.IsNullOrEmpty(m_name)) {
                    m_name = m_columns.GetColumnName(this.ShellColumnId);
                }
                return m_name;
            }
            set {
                this.m_name = value;
                m_columns.SetColumnName(this.ShellColumnId, value);
            }
        }

        private ShellViewColumns m_columns;
        private string m_name;
        private SHCOLUMNID m_ShellColumnId;

        /// <summary>
        /// Width is not stored here, so each get and set goes to the shell through the parent.
        /// </summary>
        public int Width {
            get { return m_columns.GetColumnWidth(this.ShellColumnId); }
            set { this.m_columns.SetColumnWidth(this.ShellColumnId, value); }
        }

        public SHCOLUMNID ShellColumnId {
            get { return m_ShellColumnId; }
        }

        internal ShellViewColumn(ShellViewColumns pParent, SHCOLUMNID pShellColumnId, string pName)
        {
            this.m_columns = pParent;
            this.m_name = pName;
            this.m_ShellColumnId = pShellColumnId;
        }

        /// <summary>
        /// Equality and the hash use only the column id. A new wrapper for the same id therefore
        /// matches an existing one in List lookups such as Contains and IndexOf.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ShellViewColumn)) {
                return false;
            }
            return this.ShellColumnId.Equals((obj as ShellViewColumn).ShellColumnId);
        }

        public override int GetHashCode()
        {
            return m_ShellColumnId.GetHashCode();
        }

    }
}
