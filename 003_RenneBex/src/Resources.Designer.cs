namespace RenneBex
{
	/// <summary>A strongly-typed resource class, for looking up localized strings, etc.</summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
	[System.Diagnostics.DebuggerNonUserCodeAttribute()]
	internal partial class Resources
	{

		private static System.Resources.ResourceManager resourceMan;

		private static System.Globalization.CultureInfo resourceCulture;

		internal Resources()
		{
		}

		/// <summary>Returns the cached ResourceManager instance used by this class.</summary>
		internal static System.Resources.ResourceManager GetResourceManager()
		{
			if ((resourceMan == null))
			{
				System.Resources.ResourceManager temp = new System.Resources.ResourceManager("RenneBex.Resources", typeof(Resources).Assembly);
				resourceMan = temp;
			}
			return resourceMan;
		}

		/// <summary>Returns the culture used for all resource lookups using this strongly typed resource class.</summary>
		internal static System.Globalization.CultureInfo GetCulture()
		{
			return resourceCulture;
		}

		/// <summary>Overrides the current thread's CurrentUICulture property for all resource lookups using this
		///   strongly typed resource class.</summary>
		internal static void SetCulture(System.Globalization.CultureInfo value)
		{
			resourceCulture = value;
		}

		/// <summary>Looks up a localized string.</summary>
		internal static string GetAllControlPanelItems()
		{
			return GetResourceManager().GetString("AllControlPanelItems", resourceCulture);
		}

		/// <summary>Looks up a localized string.</summary>
		internal static string GetArrangeIconsBy()
		{
			return GetResourceManager().GetString("ArrangeIconsBy", resourceCulture);
		}

		/// <summary>Looks up a localized string.</summary>
		internal static string GetBlank()
		{
			return GetResourceManager().GetString("Blank", resourceCulture);
		}

		/// <summary>Looks up a localized string.</summary>
		internal static string GetControlPanel()
		{
			return GetResourceManager().GetString("ControlPanel", resourceCulture);
		}

		/// <summary>Looks up a localized string.</summary>
		internal static string GetElipsis()
		{
			return GetResourceManager().GetString("Elipsis", resourceCulture);
		}

		/// <summary>Looks up a localized string.</summary>
		internal static string GetExtensionsHiddenKey()
		{
			return GetResourceManager().GetString("ExtensionsHiddenKey", resourceCulture);
		}

		/// <summary>Looks up a localized string.</summary>
		internal static string GetExtensionsHiddenValue()
		{
			return GetResourceManager().GetString("ExtensionsHiddenValue", resourceCulture);
		}

		/// <summary>Looks up a localized string.</summary>
		internal static string GetFileExists()
		{
			return GetResourceManager().GetString("FileExists", resourceCulture);
		}

		/// <summary>Looks up a localized string.</summary>
		internal static string GetCysarenComponentCheckboxWarning()
		{
			return GetResourceManager().GetString("CysarenComponent_Checkbox_Warning", resourceCulture);
		}

		/// <summary>Looks up a localized resource of type System.Drawing.Bitmap.</summary>
		internal static System.Drawing.Bitmap GetHistoryArrowLeftImage()
		{
			object obj = GetResourceManager().GetObject("RenneBexHistoryToolStripArrowLeft", resourceCulture);
			return ((System.Drawing.Bitmap)(obj));
		}

		/// <summary>Looks up a localized resource of type System.Drawing.Bitmap.</summary>
		internal static System.Drawing.Bitmap GetHistoryArrowRightImage()
		{
			object obj = GetResourceManager().GetObject("RenneBexHistoryToolStripArrowRight", resourceCulture);
			return ((System.Drawing.Bitmap)(obj));
		}

		/// <summary>Looks up a localized string.</summary>
		internal static string GetListViewOwnerDraw()
		{
			return GetResourceManager().GetString("ListView_OwnerDraw", resourceCulture);
		}

		/// <summary>Looks up a localized string.</summary>
		internal static string GetLocationUnavailable()
		{
			return GetResourceManager().GetString("Location_Unavailable", resourceCulture);
		}

		/// <summary>Looks up a localized string.</summary>
		internal static string GetNewFolder()
		{
			return GetResourceManager().GetString("NewFolder", resourceCulture);
		}

		/// <summary>Looks up a localized string.</summary>
		internal static string GetNewShortcut()
		{
			return GetResourceManager().GetString("NewShortcut", resourceCulture);
		}

		/// <summary>Looks up a localized string.</summary>
		internal static string GetParentFolder()
		{
			return GetResourceManager().GetString("ParentFolder", resourceCulture);
		}

		/// <summary>Looks up a localized string.</summary>
		internal static string GetShellNewRegistryKey()
		{
			return GetResourceManager().GetString("ShellNewRegistryKey", resourceCulture);
		}

		/// <summary>Looks up a localized string.</summary>
		internal static string GetTreeViewDrawMode()
		{
			return GetResourceManager().GetString("TreeView_DrawMode", resourceCulture);
		}

		/// <summary>Looks up a localized string.</summary>
		internal static string GetTreeViewShowLinesWarning()
		{
			return GetResourceManager().GetString("TreeView_ShowLines_Warning", resourceCulture);
		}
	}
}
