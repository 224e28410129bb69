/*
 * Lists Control Panel items as an enum and maps each one to a fixed GUID in GetGuid, which uses
 * one switch with a case per member. The enum has no explicit values, and each case matches its
 * member by name. Any value without a case ends in the default branch, so the caller gets an
 * exception rather than an empty Guid.
 */
using System;

namespace RenneBex.Dialogs
{
    /// <summary>
    /// Control Panel items that the ControlPanelTaskDialog can open.
    /// </summary>
    public enum ControlPanelItem
    {
        /// <summary>
        /// The members take the implicit values 0 to 23, in this order. Each member needs its own
        /// case in GetGuid below.
        /// </summary>
        AccessibilityOptions,
        ActionCenter,
        AdministrativeTools,
        AutoPlay,
        DateAndTime,
        DefaultPrograms,
        DeviceManager,
        DevicesAndPrinters,
        DisplayProperties,
        FolderOptions,
        Fonts,
        InternetOptions,
        Keyboard,
        Mouse,
        NetworkAndSharingCenter,
        Personalization,
        PowerOptions,
        ProgramsAndFeatures,
        RegionAndLanguage,
        Sound,
        System,
        UserAccounts,
        WindowsFirewall,
        WindowsUpdate
    }

    /// <summary>
    /// The canonical GUIDs of the Control Panel items.
    /// </summary>
    public static class ControlPanelItemGuid
    {
        /// <summary>
        /// Each case parses its string constant into a new Guid on every call, and nothing is
        /// cached. The result depends only on the member passed in, so a member added to the enum
        /// without a case fails here and not at compile time.
        /// </summary>
        public static Guid GetGuid(ControlPanelItem item)
        {
            switch (item)
            {
                case ControlPanelItem.AccessibilityOptions: return new Guid("D555645E-D4F8-4C29-A827-D93C859C4F2A");
                case ControlPanelItem.ActionCenter: return new Guid("BB64F8A7-BEE7-4E1A-AB8D-7D8273F7FDB6");
                case ControlPanelItem.AdministrativeTools: return new Guid("D20EA4E1-3957-11D2-A40B-0C5020524153");
                case ControlPanelItem.AutoPlay: return new Guid("9C60DE1E-E5FC-40F4-A487-460851A8D915");
                case ControlPanelItem.DateAndTime: return new Guid("E2E7934B-DCE5-43C4-9576-7FE4F75E7480");
                case ControlPanelItem.DefaultPrograms: return new Guid("17CD9488-1228-4B2F-88CE-4298E93E0966");
                case ControlPanelItem.DeviceManager: return new Guid("74246BFC-4C96-11D0-ABEF-0020AF6B0B7A");
                case ControlPanelItem.DevicesAndPrinters: return new Guid("A8A91A66-3A7D-4424-8D24-04E180695C7A");
                case ControlPanelItem.DisplayProperties: return new Guid("C555438B-3C23-4769-A71F-B6D3D9B6053A");
                case ControlPanelItem.FolderOptions: return new Guid("6DFD7C5C-2451-11D3-A299-00C04F8EF6AF");
                case ControlPanelItem.Fonts: return new Guid("93412589-74D4-4E4E-AD0E-E0CB621440FD");
                case ControlPanelItem.InternetOptions: return new Guid("A3DD4F92-658A-410F-84FD-6FBBBEF2FFFE");
                case ControlPanelItem.Keyboard: return new Guid("725BE8F7-668E-4C7B-8F90-46BDB0936430");
                case ControlPanelItem.Mouse: return new Guid("6C8EEC18-8D75-41B2-A177-8831D59D2D50");
                case ControlPanelItem.NetworkAndSharingCenter: return new Guid("8E908FC9-BECC-40F6-915B-F4CA0E70D03D");
                case ControlPanelItem.Personalization: return new Guid("ED834ED6-4B5A-4BFE-8F11-A626DCB6A921");
                case ControlPanelItem.PowerOptions: return new Guid("025A5937-A6BE-4686-A844-36FE4BEC8B6D");
                case ControlPanelItem.ProgramsAndFeatures: return new Guid("7B81BE6A-CE2B-4676-A29E-EB907A5126C5");
                case ControlPanelItem.RegionAndLanguage: return new Guid("62D8ED13-C9D0-4CE8-A914-47DD628FB1B0");
                case ControlPanelItem.Sound: return new Guid("F2DDFC82-8F12-4CDD-B7DC-D4FE1425AA4D");
                case ControlPanelItem.System: return new Guid("BB06C0E4-D293-4F75-8A90-CB05B6477EEE");
                case ControlPanelItem.UserAccounts: return new Guid("60632754-C523-4B62-B45C-4172DA012619");
                case ControlPanelItem.WindowsFirewall: return new Guid("4026492F-2F69-46B8-B9BF-5654FC07E423");
                case ControlPanelItem.WindowsUpdate: return new Guid("36EEF7DB-88AD-4E81-AD49-0E313F0C35F8");
                // This branch is reached by any integer cast to ControlPanelItem outside 0 to 23.
                // For example, (ControlPanelItem)24 matches no case and throws. It is also reached
                // by a member added to the enum without a case above. The exception names the
                // parameter "item".
                default: throw new ArgumentOutOfRangeException("item");
            }
        }
    }
}
