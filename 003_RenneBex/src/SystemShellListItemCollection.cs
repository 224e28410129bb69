using System;
using System.Collections.Generic;
using System.Collections;
using RenneBex.IO;

namespace RenneBex
{
	/// <summary>
	/// This List is used for collections for the shell list view. (e.g. 
	/// the <see cref="ControlBase.Items">ControlBase.Items</see> property)<br />
	/// It might be <b>ReadOnly</b>. This list be used as normal IList&lt;T&gt; class.
	/// </summary>
	public class SystemShellListItemCollection<ITEM_CLASS> : IList<ITEM_CLASS> where ITEM_CLASS : IShellItem
	{
		/// <summary>
		/// Backing store for all members; the read-only flag guards only the public mutators, so
		/// internal code can still fill or clear it through AddInternal and ClearInternal.
		/// </summary>
		readonly List<ITEM_CLASS> items = new List<ITEM_CLASS>();


		bool isReadOnly = true;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public SystemShellListItemCollection(bool isReadOnly)
		{
			// Fixed for the lifetime of the instance; there is no setter, so the mutability of a
			// collection is decided once at construction.
			this.isReadOnly = isReadOnly;
		}


		public int IndexOf(ITEM_CLASS item)
		{
			return items.IndexOf(item);
		}

		/// <summary>
		/// Returns the zero-based index of the specified path, or -1 if the path cannot be found.
		/// </summary>
		/// <param name="path">The path to search for.</param>
		/// <returns>The zero-based index of the item in the collection that matches <paramref name="path"/>. If a match is not found, returns -1.</returns>
		public int IndexOfPath(string path)
		{
			// Null or empty paths never match, so no item with an empty FullPath can be found this
			// way.
			if (String.IsNullOrEmpty(path))
				return -1;

			// Linear scan returning the first match; if two items share a path, the lower index
			// wins.
			for (int i = 0; i <= items.Count - 1; i++)
			{
				var lvItem = items[i];
				if (PathCollection.SamePath(path, lvItem.FullPath))
					return i;
			}

			return -1;
		}

		public void Insert(int index, ITEM_CLASS item)
		{
			if (IsReadOnly)
				throw new InvalidOperationException("An item cannot be inserted into a " + GetType().Name);

			items.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			if (IsReadOnly)
				throw new InvalidOperationException("An item cannot be removed from a " + GetType().Name);

			items.RemoveAt(index);
		}

		public ITEM_CLASS this[int index]
		{
			get { return items[index]; }
			// Setting by index is refused even when the collection is writable; replace an item
			// with RemoveAt followed by Insert.
			set { throw new InvalidOperationException("An item at index cannot be set in a " + GetType().Name); }
		}



		/// <summary>
		/// Makes it possible to add new items to the collection.
		/// An item cannot be added, if <see cref="IsReadOnly"/> is <see langword="true"/>.
		/// </summary>		
		public virtual void Add(ITEM_CLASS item)
		{
			if (IsReadOnly)
				throw new InvalidOperationException("An item cannot be added to a " + GetType().Name);

			AddInternal(item);
		}

		internal void AddInternal(ITEM_CLASS item)
		{
			// Null is rejected here rather than in Add, so internal fills get the same check as
			// public ones.
			if (item == null)
				throw new ArgumentNullException("item");

			items.Add(item);
		}

		/// <summary>
		/// Clears this instance. A collection cannot be cleared, if <see cref="IsReadOnly"/> is <see langword="true"/>.
		/// </summary>
		public virtual void Clear()
		{
			if (IsReadOnly)
				throw new InvalidOperationException("Cannot clear a " + GetType().Name);

			ClearInternal();
		}

		internal void ClearInternal()
		{
			items.Clear();
		}

		public bool Contains(ITEM_CLASS item)
		{
			return items.Contains(item);
		}

		public void CopyTo(ITEM_CLASS[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return items.Count; }
		}

		public bool IsReadOnly
		{
			get { return isReadOnly; }
		}

		public bool Remove(ITEM_CLASS item)
		{
			if (IsReadOnly)
				throw new Exception("Cannot remove from a " + GetType().Name + " collection is readonly");

			return items.Remove(item);
		}

		public IEnumerator<ITEM_CLASS> GetEnumerator()
		{
			// Enumerates the live list, so adding or removing items during a foreach throws from
			// List's version check.
			foreach (var item in items)
				yield return item;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public string[] GetFilePaths()
		{
			string[] paths = new string[Count];
			// Starts at -1 because the pre-increment below makes the first write go to index 0.
			int i = -1;
			foreach (var item in this)
			{
				paths[++i] = item.FullPath;
			}
			return paths;
		}
	}
}
