/*
 * Declares COM interfaces and constants for shell interop: a file dialog interface with a set of
 * option bit values, a drag-and-drop target, an interface with activation, focus and accelerator
 * calls, and a fixed control name. The interfaces are ComImport declarations bound by their Guid
 * attributes with IUnknown-based layout. The runtime therefore calls their methods by slot in
 * declaration order, and adding, removing or reordering members would call the wrong native
 * method. Methods marked PreserveSig hand back the raw HRESULT as an int instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RenneBex.Com;

namespace RenneBex
{
    internal static partial class FileDialogNative
    {
        /// <summary>
        /// Each constant is a single bit, so several can be OR-ed into one uint, the type that
        /// SetOptions takes and GetOptions reports.
        /// </summary>
        public const uint OptionBit32 = 32u;
        public const uint OptionBit64 = 64u;
        public const uint OptionBit256 = 256u;
        public const uint OptionBit65536 = 65536u;
        public const uint OptionBit33554432 = 33554432u;

        [ComImport] [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)] [Guid("42f85136-db7e-439c-85f1-e4075d135fc8")]
        internal interface IShellFileDialog
        {
            /// <summary>
            /// Show keeps its raw HRESULT, so any result other than S_OK comes back as a nonzero
            /// int rather than an exception.
            /// </summary>
            [PreserveSig]
            int Show([In, Optional] IntPtr hwndOwner);  // IModalWindow
            uint SetFileTypes([In] uint cFileTypes, [In, MarshalAs(UnmanagedType.LPArray)] IntPtr rgFilterSpec);
            uint SetFileTypeIndex([In] uint iFileType);
            uint GetFileTypeIndex(out uint piFileType);
            /// <summary>
            /// Unadvise takes the cookie that Advise writes out to undo the registration.
            /// </summary>
            uint Advise([In, MarshalAs(UnmanagedType.Interface)] IntPtr pfde, out uint pdwCookie);
            uint Unadvise([In] uint dwCookie);
            uint SetOptions([In] uint fos);
            uint GetOptions(out uint pfos);
            void SetDefaultFolder([In, MarshalAs(UnmanagedType.Interface)] IShellItemNative psi);
            uint SetFolder([In, MarshalAs(UnmanagedType.Interface)] IShellItemNative psi);
            uint GetFolder([MarshalAs(UnmanagedType.Interface)] out IShellItemNative ppsi);
            uint GetCurrentSelection([MarshalAs(UnmanagedType.Interface)] out IShellItemNative ppsi);
            uint SetFileName([In, MarshalAs(UnmanagedType.LPWStr)] string pszName);
            uint GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);
            uint SetTitle([In, MarshalAs(UnmanagedType.LPWStr)] string pszTitle);
            uint SetOkButtonLabel([In, MarshalAs(UnmanagedType.LPWStr)] string pszText);
            uint SetFileNameLabel([In, MarshalAs(UnmanagedType.LPWStr)] string pszLabel);
            int GetResult([MarshalAs(UnmanagedType.Interface)] out IShellItemNative ppsi);
            uint AddPlace([In, MarshalAs(UnmanagedType.Interface)] IShellItemNative psi, uint fdcp);
            uint SetDefaultExtension([In, MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);
            uint Close([MarshalAs(UnmanagedType.Error)] uint hr);
            uint SetClientGuid([In] ref Guid guid);
            uint ClearClientData();
            uint SetFilter([MarshalAs(UnmanagedType.Interface)] IntPtr pFilter);
        }
    }

    [ComImport, Guid("00000122-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDragDropTarget
    {
        /// <summary>
        /// pdwEffect is passed by ref so the method can read the incoming value and write back a
        /// new one, while pt is passed by value as a POINTL.
        /// </summary>
        [PreserveSig]
        int DragEnter(System.Runtime.InteropServices.ComTypes.IDataObject pDataObj, int grfKeyState,
                POINTL pt, ref DragDropEffects pdwEffect);
        [PreserveSig]
        int DragOver(int grfKeyState, POINTL pt, ref DragDropEffects pdwEffect);
        [PreserveSig]
        int DragLeave();
        [PreserveSig]
        int Drop(System.Runtime.InteropServices.ComTypes.IDataObject pDataObj, int grfKeyState, POINTL pt,
                ref DragDropEffects pdwEffect);
    }

    [ComImport, Guid("68284faa-6a48-11d0-8c78-00c04fd918b4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IControlActivation
    {
        [PreserveSig]
        int UIActivateIO(bool fActivate, ref System.Windows.Forms.Message pMsg);

        [PreserveSig]
        int HasFocusIO();

        [PreserveSig]
        int TranslateAcceleratorIO(ref System.Windows.Forms.Message pMsg);
    }

    internal static class AddressComboBoxConstants
    {
        public const string AddressComboBoxName = "Address::ComboBox";
    }
}
