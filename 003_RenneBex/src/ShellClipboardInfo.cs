using System.Collections.Specialized;
using System.Windows.Forms;

namespace RenneBex
{
    /// <summary>
    /// The file paths a copy put on the clipboard. It is read as the path list of the operation and,
    /// where one path is wanted, as its first path.
    /// </summary>
    internal sealed class ShellClipboardInfo
    {
        private readonly StringCollection m_Paths;

        private ShellClipboardInfo(StringCollection paths)
        {
            m_Paths = paths;
        }

        /// <summary>The file drop list on the clipboard now.</summary>
        internal static ShellClipboardInfo ReceivingPaths
        {
            get { return new ShellClipboardInfo(Clipboard.ContainsFileDropList() ? Clipboard.GetFileDropList() : new StringCollection()); }
        }

        public static implicit operator StringCollection(ShellClipboardInfo info)
        {
            return info.m_Paths;
        }

        public static implicit operator string(ShellClipboardInfo info)
        {
            return info.m_Paths.Count > 0 ? info.m_Paths[0] : null;
        }
    }
}
