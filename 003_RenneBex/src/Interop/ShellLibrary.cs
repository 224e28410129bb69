/*
 * Declares the COM interface for shell libraries (collections such as Documents that group several
 * folders) and the class id of the shell object that implements it. Because of PreserveSig, every
 * method returns its HRESULT as an int and never throws, so a failure reaches the caller as a
 * negative value that must be checked. The declaration order of the methods fixes the vtable slot
 * each call uses. Inserting, removing or reordering a member sends every later call to the wrong
 * native method.
 */
using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
    /// <summary>IShellLibrary: a library (Documents, Music ...) and its folders.</summary>
    [ComImport, Guid("11A66EFA-382E-451A-9234-1E0E12EF3085"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellLibrary
    {
        [PreserveSig] int LoadLibraryFromItem(IShellItemNative psiLibrary, uint grfMode);
        [PreserveSig] int LoadLibraryFromKnownFolder(ref Guid kfidLibrary, uint grfMode);
        [PreserveSig] int AddFolder(IShellItemNative psiLocation);
        [PreserveSig] int RemoveFolder(IShellItemNative psiLocation);
        /// <summary>
        /// The folder collection comes back as a raw interface pointer of the type named by riid.
        /// The caller owns that reference and must wrap or release it.
        /// </summary>
        [PreserveSig] int GetFolders(int lff, ref Guid riid, out IntPtr ppv);
        [PreserveSig] int ResolveFolder(IShellItemNative psiFolderToResolve, uint dwTimeout, ref Guid riid, out IntPtr ppv);
        [PreserveSig] int GetDefaultSaveFolder(int dsft, ref Guid riid, out IShellItemNative ppv);
        [PreserveSig] int SetDefaultSaveFolder(int dsft, IShellItemNative psi);
        [PreserveSig] int GetOptions(out int plofOptions);
        [PreserveSig] int SetOptions(int lofMask, int lofOptions);
        [PreserveSig] int GetFolderType(out Guid pftid);
        [PreserveSig] int SetFolderType(ref Guid ftid);
        [PreserveSig] int GetIcon([MarshalAs(UnmanagedType.LPWStr)] out string ppszIcon);
        [PreserveSig] int SetIcon([MarshalAs(UnmanagedType.LPWStr)] string pszIcon);
        [PreserveSig] int Commit();
        [PreserveSig] int Save(IShellItemNative psiFolderToSaveIn, [MarshalAs(UnmanagedType.LPWStr)] string pszLibraryName, int lsf, out IShellItemNative ppsiSavedTo);
        [PreserveSig] int SaveInKnownFolder(ref Guid kfidToSaveIn, [MarshalAs(UnmanagedType.LPWStr)] string pszLibraryName, int lsf, out IShellItemNative ppsiSavedTo);
    }

    internal static class ShellLibraryGuids
    {
        /// <summary>CLSID_ShellLibrary.</summary>
        internal static readonly Guid CLSID_ShellLibrary = new Guid("D9B3211D-E57F-4426-AAEF-30A806ADD397");
    }
}
