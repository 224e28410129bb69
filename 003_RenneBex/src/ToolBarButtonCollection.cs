/*
 * Keeps each button's Parent pointing at the owning toolbar only while the button is in the
 * collection, and calls the owner's ButtonsChanged after every change so the native buttons follow
 * the list.
 */
using System.Collections.ObjectModel;

namespace RenneBex
{
	/// <summary>
	/// The buttons of a <see cref="Win32ToolBar"/>; adding and removing also changes the native
	/// toolbar.
	/// </summary>
	public class ToolBarButtonCollection : Collection<Win32ToolBarButton>
	{
		private readonly Win32ToolBar m_Owner;

		internal ToolBarButtonCollection(Win32ToolBar pOwner)
		{
			m_Owner = pOwner;
		}

		protected override void InsertItem(int index, Win32ToolBarButton item)
		{
			item.Parent = m_Owner;
			base.InsertItem(index, item);
			// Runs after the base insert so the owner sees the new count: appending at index 3 of
			// four buttons, with three native ones, inserts just one.
			m_Owner.ButtonsChanged(index);
		}

		protected override void SetItem(int index, Win32ToolBarButton item)
		{
			this[index].Parent = null;
			item.Parent = m_Owner;
			base.SetItem(index, item);
			m_Owner.ButtonsChanged(0);
		}

		protected override void RemoveItem(int index)
		{
			this[index].Parent = null;
			base.RemoveItem(index);
			m_Owner.ButtonsChanged(0);
		}

		protected override void ClearItems()
		{
			// Parents are cleared before base.ClearItems empties the list.
			foreach (Win32ToolBarButton button in this)
				button.Parent = null;
			base.ClearItems();
			m_Owner.ButtonsChanged(0);
		}
	}
}
