// Linux stand-in for the Windows user32 SendMessageW of ComboBoxNativeMethods.Win32.cs (CB_GETCOMBOBOXINFO): Mono's
// managed combo box has no native list window to report, so the information stays empty.
namespace RenneBex
{
    partial class AddressComboBox
    {
        internal static partial class ComboBoxNativeMethods
        {
            static nint SendMessageW(nint hWnd, int msg, nint wParam, out ComboBoxInfo lParam)
            {
                lParam = default(ComboBoxInfo);
                return 0;
            }
        }
    }
}
