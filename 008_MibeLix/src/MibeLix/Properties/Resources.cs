using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace MibeLix.Properties
{
    [DebuggerNonUserCode()]
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    public class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("MibeLix.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string BTN_Cancel
        {
            get
            {
                return ResourceManager.GetString("BTN_Cancel", resourceCulture);
            }
        }

        public static string BTN_CancelAll
        {
            get
            {
                return ResourceManager.GetString("BTN_CancelAll", resourceCulture);
            }
        }

        public static string BTN_Overwrite
        {
            get
            {
                return ResourceManager.GetString("BTN_Overwrite", resourceCulture);
            }
        }

        public static string BTN_OverwriteAll
        {
            get
            {
                return ResourceManager.GetString("BTN_OverwriteAll", resourceCulture);
            }
        }

        public static string BTN_OverwriteAllOlder
        {
            get
            {
                return ResourceManager.GetString("BTN_OverwriteAllOlder", resourceCulture);
            }
        }

        public static string BTN_Rename
        {
            get
            {
                return ResourceManager.GetString("BTN_Rename", resourceCulture);
            }
        }

        public static string BTN_RenameAll
        {
            get
            {
                return ResourceManager.GetString("BTN_RenameAll", resourceCulture);
            }
        }

        public static string BTN_Skip
        {
            get
            {
                return ResourceManager.GetString("BTN_Skip", resourceCulture);
            }
        }

        public static string BTN_SkipAll
        {
            get
            {
                return ResourceManager.GetString("BTN_SkipAll", resourceCulture);
            }
        }

        public static string ClearCompletedJobs_TT
        {
            get
            {
                return ResourceManager.GetString("ClearCompletedJobs_TT", resourceCulture);
            }
        }

        public static string JobNameMultipleItems
        {
            get
            {
                return ResourceManager.GetString("JobNameMultipleItems", resourceCulture);
            }
        }

        public static string MSG_DoesNotExist
        {
            get
            {
                return ResourceManager.GetString("MSG_DoesNotExist", resourceCulture);
            }
        }

        public static string MSG_ErrorDirectoryExists
        {
            get
            {
                return ResourceManager.GetString("MSG_ErrorDirectoryExists", resourceCulture);
            }
        }

        public static string MSG_ErrorFileExists
        {
            get
            {
                return ResourceManager.GetString("MSG_ErrorFileExists", resourceCulture);
            }
        }

        public static string MSG_SkippedExists
        {
            get
            {
                return ResourceManager.GetString("MSG_SkippedExists", resourceCulture);
            }
        }

        public static string MSG_SkippedSame
        {
            get
            {
                return ResourceManager.GetString("MSG_SkippedSame", resourceCulture);
            }
        }

        public static string Pause
        {
            get
            {
                return ResourceManager.GetString("Pause", resourceCulture);
            }
        }

        public static string Res_Completed
        {
            get
            {
                return ResourceManager.GetString("Res_Completed", resourceCulture);
            }
        }

        public static string Res_Enumerating
        {
            get
            {
                return ResourceManager.GetString("Res_Enumerating", resourceCulture);
            }
        }

        public static string Res_Failed
        {
            get
            {
                return ResourceManager.GetString("Res_Failed", resourceCulture);
            }
        }

        public static string Res_Processing
        {
            get
            {
                return ResourceManager.GetString("Res_Processing", resourceCulture);
            }
        }

        public static string Res_Queued
        {
            get
            {
                return ResourceManager.GetString("Res_Queued", resourceCulture);
            }
        }

        public static string Res_Stopped
        {
            get
            {
                return ResourceManager.GetString("Res_Stopped", resourceCulture);
            }
        }

        public static string SizeMB
        {
            get
            {
                return ResourceManager.GetString("SizeMB", resourceCulture);
            }
        }

        public static string SizeMiB
        {
            get
            {
                return ResourceManager.GetString("SizeMiB", resourceCulture);
            }
        }

        public static string TXT_Conflict
        {
            get
            {
                return ResourceManager.GetString("TXT_Conflict", resourceCulture);
            }
        }

        public static string TXT_Destination
        {
            get
            {
                return ResourceManager.GetString("TXT_Destination", resourceCulture);
            }
        }

        public static string TXT_Source
        {
            get
            {
                return ResourceManager.GetString("TXT_Source", resourceCulture);
            }
        }
    }
}
