/*
 * Caches the file size, reading it lazily once and clearing it whenever Path changes; FileCount
 * always returns 0.
 */
namespace RenneBex
{
    using System;
    
    public partial class FileListItem : CustomFileListItem
    {
        public override string Path
        {
            get { return base.Path; }
            set
            {
                if (base.Path == value)
                {
                    return;
                }
                
                base.Path = value;

                m_FileSize = -1;
            }
        }
        
        public override long FileSize
        {
            get
            {
                // A value of -1 means the size is not yet read; folders report 0 without any
                // file-system call.
                if (m_FileSize < 0)
                {
                    m_FileSize = IsFolder() ? 0L : IO.File.GetLength(Path);
                }
                
                return m_FileSize;
            }
        }
        
        [Obsolete("Not supported.")]
        public int FileCount
        {
            get { return 0; }
        }
    }
}
