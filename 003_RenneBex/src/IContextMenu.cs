using System;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace RenneBex
{
    /// <summary>
    /// Contains methods that either create, modify, or query the characteristics of a context menu.
    /// </summary>
    [ComImport]
    [Guid("000214e4-0000-0000-c000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IContextMenu
    {
        /// <summary>Adds commands to the shortcut menu.</summary>
        /// <param name="hMenu">The shortcut menu to be filled.</param>
        /// <param name="indexMenu">The position for the first menu item of the shell extension.</param>
        /// <param name="idCmdFirst">The minimum value that the handler can specify for a menu item identifier.</param>
        /// <param name="idCmdLast">
        /// <para>The maximum value that the handler can specify for a menu item identifier.</para>
        /// <para>
        /// Commands with identifiers ranging from idCmdFirst through idCmdFirst + <c>0xFFFF</c> can be used as well. However, 
        /// any commands with identifiers ranging from <c>0x6000</c> through <c>0x7FFF</c> are reserved.
        /// </para>
        /// </param>
        /// <param name="uFlags">
        /// <para>Optional flags that specify how the shortcut menu can be changed by handlers.</para>
        /// <para>This parameter can be one or more of the CMF* values.</para>
        /// </param>
        /// <returns>
        /// If successful, returns an <see cref="HRESULT"/> initialized severity and facility codes with the code, SEVERITY_SUCCESS, 
        /// FACILITY_NULL, and a return value of <c>1</c> in the lower word. /// Otherwise, returns an <see cref="HRESULT"/> containing 
        /// the appropriate error value.
        /// </returns>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int QueryContextMenu(IntPtr hMenu, int indexMenu, int idCmdFirst, int idCmdLast, CMF uFlags);

        /// <summary>Carries out a shortcut menu command.</summary>
        /// <param name="cmi">
        /// A pointer to a <see cref="CMINVOKECOMMANDINFO"/> structure containing information about the command.
        /// </param>
        /// <returns>
        /// If successful, returns an <see cref="HRESULT"/> initialized severity and facility codes with the code, 
        /// SEVERITY_SUCCESS, FACILITY_NULL, and a return value of <b>NOERROR</b> in the lower word. Otherwise, 
        /// returns an <see cref="HRESULT"/> containing the appropriate error value.
        /// </returns>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int InvokeCommand(ref CMINVOKECOMMANDINFOEX cmi);

        /// <summary>
        /// <para>Retrieves the Help text for a shortcut menu command.</para>
        /// <para>This method may also return a language-independent command name.</para>
        /// </summary>
        /// <param name="idcmd">Menu command identifier offset.</param>
        /// <param name="uflags">Flags specifying the information to return.</param>
        /// <param name="reserved">
        /// This parameter is reserved. It must be <c>NULL</c> when calling this method and ignored when handling the method, 
        /// unless the <paramref name="uflags"/> parameter is <see cref="GCS.VALIDATEA"/> or <see cref="GCS.VALIDATEW"/>.
        /// </param>
        /// <param name="commandstring">
        /// <para>A pointer to the buffer to receive the menu command string.</para>
        /// <para>If the flags parameter is set to <see cref="GCS.UNICODE"/>, this parameter is a pointer to a Unicode string.</para>
        /// <para>Otherwise, it is a pointer to an ANSI string.</para>
        /// </param>
        /// <param name="cch">
        /// If the uFlags parameter is set to <see cref="GCS.UNICODE"/>, this parameter contains the number of characters to copy, 
        /// including the terminating NULL character.
        /// </param>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        void GetCommandString(int idcmd, GCS uflags, int reserved, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder commandstring, int cch);
    }
}
