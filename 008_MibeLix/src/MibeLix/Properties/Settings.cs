using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;

namespace MibeLix.Properties
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("update")]
        [DebuggerNonUserCodeAttribute()]
        public string TaskmasterMode
        {
            get
            {
                return ((string)(this["TaskmasterMode"]));
            }
            set
            {
                this["TaskmasterMode"] = value;
            }
        }

        [DefaultSettingValueAttribute("True")]
        [DebuggerNonUserCodeAttribute()]
        [UserScopedSettingAttribute()]
        public bool KeepFolderDate
        {
            get
            {
                return ((bool)(this["KeepFolderDate"]));
            }
            set
            {
                this["KeepFolderDate"] = value;
            }
        }

        [DefaultSettingValueAttribute("True")]
        [DebuggerNonUserCodeAttribute()]
        [UserScopedSettingAttribute()]
        public bool TaskbarDisplayEnabled
        {
            get
            {
                return ((bool)(this["TaskbarDisplayEnabled"]));
            }
            set
            {
                this["TaskbarDisplayEnabled"] = value;
            }
        }

        [DefaultSettingValueAttribute("4")]
        [DebuggerNonUserCodeAttribute()]
        [UserScopedSettingAttribute()]
        public uint ConcurrentJobs
        {
            get
            {
                return ((uint)(this["ConcurrentJobs"]));
            }
            set
            {
                this["ConcurrentJobs"] = value;
            }
        }

        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("Dark")]
        [DebuggerNonUserCodeAttribute()]
        public string ThemeName
        {
            get
            {
                return ((string)(this["ThemeName"]));
            }
            set
            {
                this["ThemeName"] = value;
            }
        }

        [DefaultSettingValueAttribute("True")]
        [DebuggerNonUserCodeAttribute()]
        [UserScopedSettingAttribute()]
        public bool AutoScroll
        {
            get
            {
                return ((bool)(this["AutoScroll"]));
            }
            set
            {
                this["AutoScroll"] = value;
            }
        }

        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("False")]
        [DebuggerNonUserCodeAttribute()]
        public bool ClearCompleted
        {
            get
            {
                return ((bool)(this["ClearCompleted"]));
            }
            set
            {
                this["ClearCompleted"] = value;
            }
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCodeAttribute()]
        [DefaultSettingValueAttribute("False")]
        public bool CloseOnComplete
        {
            get
            {
                return ((bool)(this["CloseOnComplete"]));
            }
            set
            {
                this["CloseOnComplete"] = value;
            }
        }

        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("")]
        [DebuggerNonUserCodeAttribute()]
        public string WindowPlacement
        {
            get
            {
                return ((string)(this["WindowPlacement"]));
            }
            set
            {
                this["WindowPlacement"] = value;
            }
        }
    }
}
