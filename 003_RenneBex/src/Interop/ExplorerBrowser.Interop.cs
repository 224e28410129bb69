/*
 * COM declarations for hosting the shell's explorer browser. They cover the event sink the browser
 * calls while navigating, the pane visibility callback it asks through the host's site, and the
 * ids used to create the browser and to answer its service queries. The interfaces derive from
 * IUnknown, so their methods must stay in vtable order.
 */
using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
	/// <summary>IExplorerBrowserEvents: navigation notifications of an IExplorerBrowser (Advise).</summary>
	[ComImport, Guid("361BBDC7-E6EE-4E13-BE58-58E2240C810F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IExplorerBrowserEvents
	{
		/// <summary>
		/// PreserveSig keeps the HRESULT as the int return value, so the sink returns 0 (S_OK)
		/// itself and no exception crosses into the browser.
		/// </summary>
		[PreserveSig]
		int OnNavigationPending(IntPtr pidlFolder);

		[PreserveSig]
		int OnViewCreated([MarshalAs(UnmanagedType.Interface)] IShellView psv);

		[PreserveSig]
		int OnNavigationComplete(IntPtr pidlFolder);

		[PreserveSig]
		int OnNavigationFailed(IntPtr pidlFolder);
	}

	/// <summary>EXPLORERPANESTATE (EPS_*).</summary>
	[Flags]
	internal enum ExplorerPaneState : uint
	{
		/// <summary>
		/// The low 16 bits (StateMask) hold one state value: DontCare, DefaultOn or DefaultOff.
		/// InitialState and Force are bits above that field, e.g. DefaultOff | Force = 0x00020002,
		/// which masks back to 2.
		/// </summary>
		DontCare = 0x00000000,
		DefaultOn = 0x00000001,
		DefaultOff = 0x00000002,
		StateMask = 0x0000FFFF,
		InitialState = 0x00010000,
		Force = 0x00020000,
	}

	/// <summary>IExplorerPaneVisibility: asked by the explorer browser (through its site) which panes to show.</summary>
	[ComImport, Guid("E07010EC-BC17-44C0-97B0-46C7C95B9EDC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IExplorerPaneVisibility
	{
		/// <summary>
		/// ep names the pane being asked about; compare it with ExplorerBrowserIds.EP_NavPane.
		/// </summary>
		[PreserveSig]
		int GetPaneState(ref Guid ep, out ExplorerPaneState peps);
	}

	/// <summary>Pane ids (EP_*) and service ids used by the explorer browser host.</summary>
	internal static class ExplorerBrowserIds
	{
		public static readonly Guid CLSID_ExplorerBrowser = new Guid("71F96385-DDD6-48D3-A0C1-AE06E8B055FB");
		public static readonly Guid IID_IExplorerBrowser = new Guid("DFD3B6B5-C10C-4BE9-85F6-A66969F402F6");
		public static readonly Guid IID_ICommDlgBrowser = new Guid("000214F1-0000-0000-C000-000000000046");
		/// <summary>
		/// Both equal the Guid attribute of IExplorerPaneVisibility, so a service query and an
		/// interface query for it match the same value.
		/// </summary>
		public static readonly Guid IID_IExplorerPaneVisibility = new Guid("E07010EC-BC17-44C0-97B0-46C7C95B9EDC");
		public static readonly Guid SID_ExplorerPaneVisibility = new Guid("E07010EC-BC17-44C0-97B0-46C7C95B9EDC");
		public static readonly Guid EP_NavPane = new Guid("CB316B22-25F7-42B8-8A09-540D23A43C2F");
	}
}
