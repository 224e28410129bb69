/*
 * Binds SendMessageW with a ComboBoxInfo out parameter, so a combo box message can fill that
 * struct directly on return.
 */
using System.Runtime.InteropServices;

namespace RenneBex
{
    partial class AddressComboBox
    {
        internal static partial class ComboBoxNativeMethods
        {
            [DllImport("user32.dll", EntryPoint = "SendMessageW", CharSet = CharSet.Unicode)] static extern nint SendMessageW(
                                                        nint hWnd, int msg, nint wParam, out ComboBoxInfo lParam);
        }
    }
}
