/*
 * Creates an item with the given caption; the file size starts at -1, meaning not yet read.
 */
namespace RenneBex
{
    using System.Windows.Forms;
    
    public partial class FileListItem : CustomFileListItem
    {
        public FileListItem(string p_Caption)
			:
        base(p_Caption)
        {
            m_FileSize = -1;
        }
    }
}
