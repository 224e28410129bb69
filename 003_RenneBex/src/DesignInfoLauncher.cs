/*
 * Uses reflection to create a type from the design assembly held by the shared license checker and
 * call its ShowInfo method, and reports whether that checker found a design-time license.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Globalization;

namespace RenneBex
{
	/// <summary>
	/// Shows the design-time license information.
	/// </summary>
	internal static class DesignInfoLauncher 
	{
		private const string DesignerTypeName = "CysarenDesign.CysarenDesign";

		public static void ShowDesignInfo()
		{
			object ci = null;
			Assembly designAssembly = CommonLicenseChecking<LicenseChecker>.Instance.DesignAssembly;
			// With no design assembly available, nothing is shown and the method returns silently.
			if (designAssembly == null)
				return;

			Type designerType = designAssembly.GetType(DesignerTypeName);

			ci = designAssembly.CreateInstance(DesignerTypeName);
			// Late-bound call passing the product name, an empty string and a link, with invariant
			// culture for argument binding.
			designerType.InvokeMember("ShowInfo", BindingFlags.InvokeMethod, null, ci,
										new object[] { CommonLicenseChecking<LicenseChecker>.Instance.ProductName, string.Empty, "https://vendor.example/developer/index.shtml" },
										CultureInfo.InvariantCulture);
		}

		internal static bool IsDesignLicensed()
		{
			return CommonLicenseChecking<LicenseChecker>.Instance.IsDesignTimeLicense;
		}
	}
}
