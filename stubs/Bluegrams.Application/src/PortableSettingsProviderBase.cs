// Stand-in for Bluegrams.Application.PortableSettingsProviderBase: the base of 008's JsonSettingsProvider,
// written from what that subclass overrides and reads.
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;

namespace Bluegrams.Application
{
    /// <summary> Base of a settings provider that keeps its values in one portable store (one version only). </summary>
    public abstract class PortableSettingsProviderBase : SettingsProvider, IApplicationSettingsProvider
    {
        /// <summary> Values already read through <see cref="GetPreviousVersion"/>; <see cref="Reset"/> drops them. </summary>
        protected readonly SettingsPropertyValueCollection loadedSettings = new SettingsPropertyValueCollection();

        public override string ApplicationName { get; set; } = (Assembly.GetEntryAssembly() ?? typeof(PortableSettingsProviderBase).Assembly).GetName().Name;

        // ApplicationSettingsBase initializes the providers it creates with a null name.
        public override void Initialize(string name, NameValueCollection config)
            => base.Initialize(string.IsNullOrEmpty(name) ? Name : name, config);

        /// <summary> One store holds one version, so the previous version is the stored value. </summary>
        public virtual SettingsPropertyValue GetPreviousVersion(SettingsContext context, SettingsProperty property)
        {
            if (loadedSettings[property.Name] == null)
                loadedSettings.Add(GetPropertyValues(context, new SettingsPropertyCollection { property })[property.Name]);
            return loadedSettings[property.Name];
        }

        public virtual void Reset(SettingsContext context) => loadedSettings.Clear();

        /// <summary> Writes the stored values back, so they are kept in the current form. </summary>
        public virtual void Upgrade(SettingsContext context, SettingsPropertyCollection properties)
            => SetPropertyValues(context, GetPropertyValues(context, properties));
    }
}
