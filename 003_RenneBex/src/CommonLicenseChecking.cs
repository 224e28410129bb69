using System;
using System.ComponentModel;
using System.Reflection;

namespace RenneBex
{
	/// <summary>
	/// Design-time licence check shared by the components. A licence is only granted by the
	/// licence provider that the checker type names in its LicenseProviderAttribute; that provider
	/// lives in the design assembly. Without such a provider, or when it grants no licence, the
	/// check answers unlicensed.
	/// </summary>
	internal abstract class CommonLicenseChecking<T> where T : CommonLicenseChecking<T>, new()
	{
		private static readonly object s_Lock = new object();
		private static T s_Instance;

		private Assembly m_DesignAssembly;
		private bool m_IsDesignTimeLicense;

		/// <summary>
		/// The shared checker; the check runs once, when it is first read.
		/// </summary>
		public static T Instance
		{
			get
			{
				lock (s_Lock)
				{
					if (s_Instance == null)
					{
						T instance = new T();
						instance.Check();
						s_Instance = instance;
					}
					return s_Instance;
				}
			}
		}

		/// <summary>
		/// Name of the licensed product.
		/// </summary>
		public string ProductName
		{
			get { return LicenseChecking.c_CysarenComponentName; }
		}

		/// <summary>
		/// The assembly of the design-time licence provider, or null when there is none.
		/// </summary>
		public Assembly DesignAssembly
		{
			get { return m_DesignAssembly; }
		}

		/// <summary>
		/// True only when the design assembly's provider granted a licence in design mode.
		/// </summary>
		public bool IsDesignTimeLicense
		{
			get { return m_IsDesignTimeLicense; }
		}

		private void Check()
		{
			LicenseProviderAttribute attribute = (LicenseProviderAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(LicenseProviderAttribute), false);
			Type providerType = attribute == null ? null : attribute.LicenseProvider;
			if (providerType == null || !typeof(LicenseProvider).IsAssignableFrom(providerType))
				return;

			m_DesignAssembly = providerType.Assembly;

			if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
				return;

			LicenseProvider provider = (LicenseProvider)Activator.CreateInstance(providerType);
			License license = null;
			try
			{
				license = provider.GetLicense(LicenseManager.CurrentContext, typeof(T), this, false);
				m_IsDesignTimeLicense = license != null;
			}
			catch (LicenseException)
			{
				m_IsDesignTimeLicense = false;
			}
			finally
			{
				if (license != null)
					license.Dispose();
			}
		}
	}
}
