// Linux stand-in for the property descriptions of the Windows property system (IPropertyDescription, as
// PSGetPropertyDescription gives them): FormatForDisplay shows sizes as the shell does ("3 KB" with AlwaysKB, else
// "2.44 KB"), other values as their text; the members nothing here calls answer E_NOTIMPL.
using System;
using System.Globalization;

namespace RenneBex.LinuxShell
{
	internal sealed class PropertyDescription : IPropertyDescription
	{
		private const int E_NOTIMPL = unchecked((int)0x80004001);
		private readonly SHCOLUMNID m_Key;

		internal PropertyDescription(SHCOLUMNID key)
		{
			m_Key = key;
		}

		/// <summary>
		/// Only size keys with a ulong value heed pdfFlags here; other values take
		/// Convert.ToString, whereas Windows formats by property type and flags.
		/// </summary>
		public int FormatForDisplay(ref object propvar, PropertyDescriptionFormatOptions pdfFlags, out string ppszDisplay)
		{
			bool isSize = m_Key == SHCOLUMNID.ShellColumnSize || m_Key == SHCOLUMNID.ShellColumnVolumeFullCapacity || m_Key == SHCOLUMNID.ShellColumnVolumeFreeSize;
			if (isSize && propvar is ulong && (pdfFlags & PropertyDescriptionFormatOptions.AlwaysKB) != 0)
				ppszDisplay = string.Format(CultureInfo.CurrentCulture, "{0:N0} KB", ((ulong)propvar + 1023) / 1024);
			else if (isSize && propvar is ulong)
				ppszDisplay = ShellApi.NativeMethods.FormatByteSize((long)(ulong)propvar, false);
			else
				ppszDisplay = Convert.ToString(propvar, CultureInfo.CurrentCulture);
			return 0;
		}

		public int GetPropertyKey(out SHCOLUMNID pkey) { pkey = m_Key; return 0; }
		/// <summary>
		/// These members answer E_NOTIMPL with null or zero outputs, unlike Windows, whose
		/// descriptions answer from the property schema.
		/// </summary>
		public int GetCanonicalName(out string ppszName) { ppszName = null; return E_NOTIMPL; }
		public int GetPropertyType(out ushort pvartype) { pvartype = 0; return E_NOTIMPL; }
		public int GetDisplayName(out string ppszName) { ppszName = null; return E_NOTIMPL; }
		public int GetEditInvitation(out string ppszInvite) { ppszInvite = null; return E_NOTIMPL; }
		public int GetTypeFlags(uint mask, out uint ppdtFlags) { ppdtFlags = 0; return E_NOTIMPL; }
		public int GetViewFlags(out uint ppdvFlags) { ppdvFlags = 0; return E_NOTIMPL; }
		public int GetDefaultColumnWidth(out uint pcxChars) { pcxChars = 0; return E_NOTIMPL; }
		public int GetDisplayType(out int pdisplaytype) { pdisplaytype = 0; return E_NOTIMPL; }
		public int GetColumnState(out SHCOLSTATE pcsFlags) { pcsFlags = 0; return E_NOTIMPL; }
		public int GetGroupingRange(out int pgr) { pgr = 0; return E_NOTIMPL; }
		public int GetRelativeDescriptionType(out int prdt) { prdt = 0; return E_NOTIMPL; }
		public int GetRelativeDescription(IntPtr propvar1, IntPtr propvar2, out string ppszDesc1, out string ppszDesc2) { ppszDesc1 = ppszDesc2 = null; return E_NOTIMPL; }
		public int GetSortDescription(out int psd) { psd = 0; return E_NOTIMPL; }
		public int GetSortDescriptionLabel(bool fDescending, out string ppszDescription) { ppszDescription = null; return E_NOTIMPL; }
		public int GetAggregationType(out int paggtype) { paggtype = 0; return E_NOTIMPL; }
		public int GetConditionType(out int pcontype, out int popDefault) { pcontype = popDefault = 0; return E_NOTIMPL; }
		public int GetEnumTypeList(ref Guid riid, out IntPtr ppv) { ppv = IntPtr.Zero; return E_NOTIMPL; }
		public int CoerceToCanonicalValue(IntPtr ppropvar) { return E_NOTIMPL; }
		public int IsValueCanonical(IntPtr propvar) { return E_NOTIMPL; }
	}
}
