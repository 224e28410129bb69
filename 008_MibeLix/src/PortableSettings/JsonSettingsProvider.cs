/*
 * Stores application settings in one shared JSON file. Each settings group is a JSON object keyed
 * by the context's GroupName, and each property sits beside a "-IsDefault" flag. Every read and
 * write parses the whole file again. A write reads the file, merges this group's values and
 * rewrites it indented. Read or reset failures show a message box, request shutdown and then
 * throw.
 */
using Bluegrams.Application;
using Bluegrams.Application.DynamicVariables;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;

namespace PortableSettings
{
    // Configures the Bluegrams.Application library to store settings in a shared JSON file instead of writing to the real app config.
    public class JsonSettingsProvider : Bluegrams.Application.PortableSettingsProviderBase, IApplicationSettingsProvider
    {
        /// <summary>
        /// Holds the file name that SettingsFilePath combines with the shared app-data folder.
        /// </summary>
        public static string SettingsFolder { get; set; } = "settings.json";
        public override string Name
            => "SettingProvider_" + ApplicationName;
        public static void RegisterSettings(params ApplicationSettingsBase[] settingsList)
        {
            // Reload runs on the UI dispatcher when an Application exists, and inline on the
            // calling thread when none does.
            var reloadgenericsettings = new Action(() =>
                settingsList.ToList().ForEach(b => b.Reload()));
            if (Application.Current != null)
                Application.Current.Dispatcher.Invoke(reloadgenericsettings);
            else
                reloadgenericsettings();
        }
        private string SettingsFilePath
            => Path.Combine(ApplicationPaths.AppDataPathShared, SettingsFolder);
        public override void Reset(SettingsContext d)
        {
            var f = new JObject();
            var n = SettingsFilePath;

            // The file is overwritten with "{}", an empty object, so every group falls back to
            // defaults on the next read.
            try { File.WriteAllText(n, JsonConvert.SerializeObject(f)); }
            catch (Exception exc)
            {
                LibTaskmaster.Log.Error("[SETTINGS]", "[PortableSettings]", LibTaskmaster.LogLevel.Error, LibTaskmaster.LogText.Prepare("SettingsInteractor: CATASTROPHIC FAILURE reseting settings to defaults. " + exc));
                var o = $"Taskmaster needs to close because it cannot reset the settings.\n\nError = {exc}";
                System.Windows.MessageBox.Show(o, LibTaskmaster.OXo.VP6e_, MessageBoxButton.OK, MessageBoxImage.Warning);
                Application.Current?.Shutdown();
                throw new ApplicationException($"Taskmaster needs to close because it cannot get default settings.\n\nError = {exc}", exc);
            }
            // Reached only after the write succeeded, because the catch always throws.
            loadedSettings.Clear(); base.Reset(d);
        }
        private Newtonsoft.Json.Linq.JObject ReadSettings()
        {
            // With --portable on the command line nothing is read, so every property gets its
            // default.
            if (Environment.GetCommandLineArgs().Contains("--portable"))
                return new Newtonsoft.Json.Linq.JObject();

            var d = SettingsFilePath; var f = new Newtonsoft.Json.Linq.JObject();
            // A missing file is not an error: the empty object yields defaults everywhere.
            if (!File.Exists(d))
                return f;
            try
            {
                // Invalid JSON makes JObject.Parse throw, which lands in the catch below.
                f = JObject.Parse(File.ReadAllText(d));
                if (f is null)
                {
                    LibTaskmaster.Log.Error("[SETTINGS]", "[PortableSettings]", LibTaskmaster.LogLevel.Error, LibTaskmaster.LogText.Prepare("SettingsInteractor: File is null"));
                    Reset(new SettingsContext());
                    f = JObject.Parse(File.ReadAllText(d));
                    if (f is null)
                    {
                        var x = new ApplicationSettingsException($"Settings file can't be parsed! Read failed twice.");
                        LibTaskmaster.Log.Error("[SETTINGS]", "[PortableSettings]", LibTaskmaster.LogLevel.Error, LibTaskmaster.LogText.Prepare("SettingsInteractor: File is inaccessible. " + x), x);
                        throw x;
                    }
                    else
                        return f;
                }
                else
                    return f;
            }
            catch (Exception exc)
            {
                // Every failure in the try, including the exception thrown inside it, is logged as
                // fatal and shown in a message box. A shutdown is then requested before an
                // ApplicationException is thrown.
                LibTaskmaster.Log.Error("[SETTINGS]", "[PortableSettings]", LibTaskmaster.LogLevel.Fatal, LibTaskmaster.LogText.Prepare("SettingsInteractor: File is inaccessible. " + exc), exc);
                var o = $"Taskmaster needs to close because it cannot read from the settings file.\n\nError = {exc}";
                System.Windows.MessageBox.Show(o, LibTaskmaster.OXo.VP6e_, MessageBoxButton.OK, MessageBoxImage.Hand);
                Application.Current?.Shutdown();
                throw new ApplicationException($"Settings file can't be parsed! Read failed twice.", exc);
            }
        }
        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext d, SettingsPropertyCollection f)
        {
            var n = new SettingsPropertyValueCollection();
            foreach (SettingsProperty o in f)
                n.Add(new SettingsPropertyValue(o) { PropertyValue = ReadPropertyValue(ReadSettings(), (string)d["GroupName"], o) });
            return n;
        }
        public override void SetPropertyValues(SettingsContext d, SettingsPropertyValueCollection f)
        {
            // The outer catch swallows any exception from ReadSettings, after ReadSettings has
            // already shown its message box and requested shutdown; write failures are only
            // logged.
            try
            {

                // Reading first keeps other groups' values in the file, since the whole object is
                // written back.
                var n = ReadSettings();

                foreach (SettingsPropertyValue o in f)
                    WritePropertyValue(n, (string)d["GroupName"], o);
                try
                {
                    var s = SettingsFilePath;
                    File.WriteAllText(s, JsonConvert.SerializeObject(n, Newtonsoft.Json.Formatting.Indented));
                }
                catch (Exception exc) { LibTaskmaster.Log.Error("[SETTINGS]", "[PortableSettings]", LibTaskmaster.LogLevel.Error, LibTaskmaster.LogText.Prepare("SettingsInteractor: file write failed. " + exc), exc); }
            }
            catch
            {
            }
        }
        private object ReadPropertyValue(Newtonsoft.Json.Linq.JObject d, string f, System.Configuration.SettingsProperty n)
        {
            LibTaskmaster.Log.Trace("CMDPROP", "[PortableSettings]", LibTaskmaster.LogLevel.Critical, LibTaskmaster.LogText.Prepare("Name: " + n.Name + "  |  val: " + n.DefaultValue + "  SerClass: " + n.SerializeAs));

            // A missing group or property returns a fresh SettingsPropertyValue's PropertyValue,
            // which is the property's default. A group that is not a JSON object makes the cast
            // throw.
            if (d.ContainsKey(f))
            {
                var o = (JObject)d[f];
                if (o[n.Name] != null)
                    return o[n.Name].ToObject(System.Type.GetType(n.PropertyType.AssemblyQualifiedName));
                else
                    return new SettingsPropertyValue(n).PropertyValue;
            }
            else return new SettingsPropertyValue(n).PropertyValue;
        }
        private void WritePropertyValue(Newtonsoft.Json.Linq.JObject d, string f, System.Configuration.SettingsPropertyValue n)
        {
            var o = new JsonSerializerSettings();
            o.Converters.Add(new DynamicPropertyJsonConverter());
            JObject x;
            if (d.ContainsKey(f))
                x = (JObject)d[f];
            else
                d[f] = x = new JObject();

            // Values are serialized with DynamicPropertyJsonConverter; a property named "Width" is
            // written as "Width" plus "Width-IsDefault".
            x[n.Property.Name] = JToken.FromObject(n.PropertyValue, JsonSerializer.Create(o));
            // Here == compares object references, so the flag is true only when both are the same
            // object or both are null; only then is IsDirty cleared.
            x[n.Property.Name + "-IsDefault"] = n.Property.DefaultValue == n.PropertyValue;
            if ((bool)x[n.Property.Name + "-IsDefault"] == true)
                n.IsDirty = false;
        }
    }
}
