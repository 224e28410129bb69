/*
 * Backs a list item for a non-shell path with an absolute item id list built from Path and a
 * relative list taken from its last part. GetItemPidls builds the absolute list only when it is
 * missing. Setting Path to a new value clears both lists so the next GetItemPidls rebuilds them,
 * and SetAbsoluteItemIdList replaces them with a supplied list. The folder flag is cached after
 * its first lookup and can be forced with SetIsFolder.
 */
namespace RenneBex
{
    using System;

    using NOL = RenneBex.IO.__nacfed174ab0c127d2c66675f;

    /// <summary>
    /// Implements <see cref="ShellListItem" /> for custom paths and files that are not shell items.
    /// </summary>
    [Serializable]
    public abstract partial class CustomFileListItem : ShellListBaseItem
    {
        internal override void GetItemPidls()
        {
            if (m_AbsoluteItemIdList == null)
            {
                m_AbsoluteItemIdList = new ItemIdList(Path);
            }

            // The relative list is recomputed on every call, even when the absolute list already
            // existed.
            m_RelativeItemIdList = m_AbsoluteItemIdList.LastPart();
        }

        /// <summary>
        /// Both old lists are disposed before being replaced; p_ItemIdList must be non-null because
        /// LastPart is called on it.
        /// </summary>
        internal void SetAbsoluteItemIdList(ItemIdList p_ItemIdList)
        {
            if (m_AbsoluteItemIdList != null)
            {
                m_AbsoluteItemIdList.Dispose();
            }

            m_AbsoluteItemIdList = p_ItemIdList;

            if (m_RelativeItemIdList != null)
            {
                m_RelativeItemIdList.Dispose();
            }

            m_RelativeItemIdList = m_AbsoluteItemIdList.LastPart();
        }

        /// <summary>
        /// Gets or sets the path for the file (including name).
        /// </summary>
        public virtual String Path
        {
            get { return m_path; }
            set
            {
                // Assigning an equal string returns early, so the existing item id lists are kept.
                if (m_path == value)
                {
                    return;
                }

                m_path = value;

                // We need to refresh idlists also.
                m_AbsoluteItemIdList = null;
                m_RelativeItemIdList = null;
            }
        }

        internal Boolean IsExpanded()
        {
            // The expanded state is stored in m_bCopyContentsPasteEventFired, so any other write
            // to that field also changes this result.
            return m_bCopyContentsPasteEventFired;
        }

        internal void SetExpanded(Boolean b)
        {
            m_bCopyContentsPasteEventFired = b;
        }

        internal Boolean IsFolder()
        {
            // The result is computed once and cached, and the item id list is used when present;
            // otherwise the helper is given Path.
            if (m_folderProperty == null)
            {
                if (m_AbsoluteItemIdList != null)
                {
                    m_folderProperty = m_AbsoluteItemIdList.IsFolder;
                }
                else
                {
                    m_folderProperty = NOL.__n5af0acca57065538ce20fc86(Path);
                }
            }

            return m_folderProperty.Value;
        }

        internal void SetIsFolder(Boolean p_isFolder)
        {
            m_folderProperty = p_isFolder;
        }

        internal String GetParentPath()
        {
            // Follows the same order as IsFolder: the item id list first, then a parent path
            // worked out from Path.
            if (m_AbsoluteItemIdList != null)
            {
                return m_AbsoluteItemIdList.ParentPath;
            }
            else
            {
                return PathCollection.GetParentPathFromPath(Path);
            }
        }

        /// <summary>
        /// Gets or sets the size of the file.
        /// </summary>
        public virtual Int64 FileSize
        {
            get
            {
                return m_fileSize;
            }
            set { m_fileSize = value; }
        }

        protected CustomFileListItem(String p_Caption)
            : base(p_Caption)
        {
            // FileSize starts at -1 until a size is assigned.
            m_fileSize = -1;
        }
    }
}
