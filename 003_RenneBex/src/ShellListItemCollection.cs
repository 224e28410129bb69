/*
 * Holds a list of shell items behind the IList interface and takes a read-only flag once at
 * construction. When that flag is true, the public Add, Insert, RemoveAt, Remove and Clear calls
 * throw. The internal List_Add and List_Clear skip the flag, so code inside the assembly can fill
 * a read-only collection. Lookups by path scan the items in order.
 */
using System;
using System.Collections.Generic;

namespace RenneBex
{
	public class ShellListItemCollection<ITEM_CLASS> : IList<ITEM_CLASS>
		where ITEM_CLASS : IShellItem
	{
		readonly List<ITEM_CLASS> list = new List<ITEM_CLASS>();

		/// <summary>
		/// Collection is readonly by default in this class
		/// </summary>
		protected bool m_IsReadOnly = true;
		
		public ShellListItemCollection( bool isReadOnly )
		{
			m_IsReadOnly = isReadOnly;
		}

		public int IndexOf( ITEM_CLASS item )
		{
			return list.IndexOf( item );
		}
		
		/// <summary>
		/// A null or empty path returns -1 without scanning. Otherwise the first matching item
		/// wins, so later items with the same path are never reported.
		/// </summary>
		public int IndexOfPath( string path )
		{
			// We do a linear search and compare full paths stored
			// in the ShellListItems.

			if ( string.IsNullOrEmpty( path ) )
				return -1;
			for ( int i=0; i < list.Count; ++i )
			{
				ITEM_CLASS item = list[i];
				if ( PathCollection.SamePath( path, item.FullPath ) )
					return i;
			}
			return -1;
		}

		public void Insert( int index, ITEM_CLASS item )
		{
			if ( m_IsReadOnly )
				throw new InvalidOperationException("An item cannot be inserted into a " + GetType().Name );
			else
				list.Insert(index, item);
		}
		
		public void RemoveAt( int index )
		{
			if ( m_IsReadOnly )
				throw new InvalidOperationException("An item cannot be removed from a " + GetType().Name );
			else
				list.RemoveAt(index);
		}
		
		public ITEM_CLASS this[ int index ]
		{
			get { return list[index]; }
			// Throws whether or not the collection is read-only, so items can only be placed
			// through Add or Insert.
			set { throw new InvalidOperationException("An item at index cannot be set in a " + GetType().Name ); }
		}

		public virtual void Add( ITEM_CLASS item )
		{
			if ( m_IsReadOnly )
				throw new InvalidOperationException("An item cannot be added to a " + GetType().Name );
			else
				List_Add(item);
		}

		/// <summary>
		/// Ignores the read-only flag. A writable Add also routes here, so the null check covers
		/// both paths.
		/// </summary>
		internal void List_Add( ITEM_CLASS item )
		{
			if ( item == null ) throw new ArgumentNullException("item");
			list.Add( item );			
		}
		public virtual void Clear()
		{
			if ( m_IsReadOnly )
				throw new InvalidOperationException("Cannot clear a " + GetType().Name );
			else
				List_Clear();
		}


		internal void List_Clear()
		{
			list.Clear();
		}
		
		public bool Contains( ITEM_CLASS item )
		{
			return list.Contains( item );
		}

		public void CopyTo( ITEM_CLASS[] array, int arrayIndex )
		{
			list.CopyTo( array, arrayIndex );
		}

		public int Count
		{
			get { return list.Count; }
		}

		public bool IsReadOnly { get { return this.m_IsReadOnly; } }

		public bool Remove( ITEM_CLASS item )
		{
			if ( m_IsReadOnly )
				throw new Exception("Cannot remove from a " + GetType().Name + " collection is readonly" );
			return list.Remove(item);
		}

		public IEnumerator<ITEM_CLASS> GetEnumerator()
		{
			// The boxed List enumerator becomes invalid once the underlying list changes during
			// enumeration.
			return (IEnumerator<ITEM_CLASS>) list.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Returns the full path strings stored in an array.
		/// </summary>
		/// <returns></returns>
		public string[] GetFilePaths()
		{
			string[] filePaths = new string[ Count ];
			// Starts at -1 and is pre-incremented, so the first item lands at index 0. The array
			// is sized by Count, which gives exactly one slot per item.
			int j = -1;
			foreach ( ITEM_CLASS item in this )
				filePaths[++j] = item.FullPath;
			return filePaths;
		}
	}
}
