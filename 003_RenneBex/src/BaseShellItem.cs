/*
 * Wraps an item id list as an IShellItem and takes the full path from it. Rename, Cut and
 * OverlayImage are inert virtual defaults: false, false with writes ignored, and -1.
 */
using System;
using System.Windows.Forms;

namespace RenneBex
{
    public class BaseShellItem : IShellItem
    {
        private ItemIdList m_ItemIdList;

        public BaseShellItem()
        {
        }

        public BaseShellItem(ItemIdList p_ItemIdList)
        {
            if (p_ItemIdList == null)
            {
                throw new ArgumentNullException("p_ItemIdList");
            }

            m_ItemIdList = p_ItemIdList;
        }

        /// <summary>
        /// The list must be set first, through the constructor or AbsoluteItemIdList.
        /// </summary>
        public virtual string FullPath => m_ItemIdList.Path;

        public virtual ItemIdList AbsoluteItemIdList { get => m_ItemIdList; set => m_ItemIdList = value; }

        public virtual bool Rename(string p_NewName)
        {
            return false;
        }

        public virtual bool Cut { get => false; set{} }

        public virtual int OverlayImage { get => -1; set{} }
    }
}
