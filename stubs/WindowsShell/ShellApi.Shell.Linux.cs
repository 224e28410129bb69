// Linux stand-in for the Windows shell32 and shlwapi functions of ShellApi.NativeMethods in ShellApi.Win32.cs that are
// about the shell namespace: SHGetDesktopFolder, SHGetSpecialFolderLocation, ILGetNext, ILClone, ILCreateFromPathW,
// SHGetFileInfoW, SHGetIDListFromObject, SHGetKnownFolderIDList, SHParseDisplayName and StrRetToBufW, over the managed
// shell namespace of RenneBex.LinuxShell.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using RenneBex.LinuxShell;

namespace RenneBex
{
    public static partial class ShellApi
    {
        internal static partial class NativeMethods
        {
            private static readonly IShellFolder s_Desktop = new ShellFolderObject(new List<PidlItem>());

            public static int SHGetDesktopFolder(out IShellFolder ppshf)
            {
                ppshf = s_Desktop;
                return ShellItems.S_OK;
            }

            /// <summary>The desktop, Computer, Home (CSIDL_PERSONAL) and the folders of this machine that Environment knows.</summary>
            public static int SHGetSpecialFolderLocation(IntPtr hwndOwner, CSIDL nFolder, out IntPtr ppidl)
            {
                List<PidlItem> items = ShellItems.SpecialFolder((int)nFolder);
                ppidl = items == null ? IntPtr.Zero : Pidl.Write(items);
                return items == null ? ShellItems.E_FAIL : ShellItems.S_OK;
            }

            public static IntPtr ILGetNext(IntPtr pidl)
            {
                if (pidl == IntPtr.Zero || Marshal.ReadInt16(pidl) == 0)
                    return IntPtr.Zero;
                return pidl + (ushort)Marshal.ReadInt16(pidl);
            }

            public static IntPtr ILClone(IntPtr pidl)
            {
                return pidl == IntPtr.Zero ? IntPtr.Zero : Pidl.Write(Pidl.Read(pidl));
            }

            /// <summary>The id list of an existing path (or of Computer's parsing name), zero when there is none.</summary>
            public static IntPtr ILCreateFromPathW(string pszPath)
            {
                List<PidlItem> items = ShellItems.Parse(new List<PidlItem>(), pszPath);
                return items == null ? IntPtr.Zero : Pidl.Write(items);
            }

            /// <summary>
            /// The display name, type name, attributes and icon of an existing path, or with SHGFI_USEFILEATTRIBUTES of any
            /// name with the given attributes.
            /// </summary>
            public static IntPtr SHGetFileInfo(string pszPath, FileAttributes dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, SHGFI uFlags)
            {
                if ((uFlags & SHGFI.SHGFI_USEFILEATTRIBUTES) != 0)
                    return ShellItems.GetFileInfo(null, pszPath, dwFileAttributes, ref psfi, uFlags);
                List<PidlItem> items = ShellItems.Parse(new List<PidlItem>(), pszPath);
                return items == null ? IntPtr.Zero : ShellItems.GetFileInfo(items, pszPath, dwFileAttributes, ref psfi, uFlags);
            }

            /// <summary>The id list of a shell item or folder of the managed namespace.</summary>
            public static int SHGetIDListFromObject(IntPtr punk, out IntPtr ppidl)
            {
                ppidl = IntPtr.Zero;
                if (punk == IntPtr.Zero)
                    return ShellItems.E_INVALIDARG;
                object item = Marshal.GetObjectForIUnknown(punk);
                if (item is ShellItemObject)
                    ppidl = Pidl.Write(((ShellItemObject)item).Items);
                else if (item is ShellFolderObject)
                    ppidl = Pidl.Write(((ShellFolderObject)item).Items);
                return ppidl == IntPtr.Zero ? ShellItems.E_NOINTERFACE : ShellItems.S_OK;
            }

            /// <summary>The id list of a known folder that stands for one of the special folders SHGetSpecialFolderLocation knows.</summary>
            public static int SHGetKnownFolderIDList(Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppidl)
            {
                ppidl = IntPtr.Zero;
                foreach (KeyValuePair<ShellFolder, Guid> known in KnownFolders)
                    if (known.Value == rfid && known.Key >= 0)
                        return SHGetSpecialFolderLocation(IntPtr.Zero, (CSIDL)known.Key, out ppidl);
                return ShellItems.E_FAIL;
            }

            public static int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, uint sfgaoIn, out uint psfgaoOut)
            {
                SFGAOF attributes = 0;
                List<PidlItem> items = ShellItems.Parse(new List<PidlItem>(), pszName);
                if (items != null && sfgaoIn != 0)
                    ShellItems.TryGetAttributes(items, (SFGAOF)sfgaoIn, out attributes);
                ppidl = items == null ? IntPtr.Zero : Pidl.Write(items);
                psfgaoOut = (uint)attributes & sfgaoIn;
                return items == null ? ShellItems.E_FILENOTFOUND : ShellItems.S_OK;
            }

            public static int StrRetToBuf(ref STRRET pstr, IntPtr pidl, StringBuilder pszBuf, uint cchBuf)
            {
                string text = ShellItems.FromStrRet(ref pstr, pidl);
                if (text == null)
                    return ShellItems.E_INVALIDARG;
                pszBuf.Length = 0;
                pszBuf.Append(text, 0, Math.Min(text.Length, Math.Max((int)cchBuf - 1, 0)));
                return ShellItems.S_OK;
            }
        }
    }
}
