// Stand-in for Bluegrams.Application.ApplicationPaths: the shared app-data folder 008's settings file lives in.
using System;
using System.IO;
using System.Reflection;

namespace Bluegrams.Application
{
    public static class ApplicationPaths
    {
        /// <summary> The application's folder under the all-users app-data folder; created when missing. </summary>
        public static string AppDataPathShared
            => Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                (Assembly.GetEntryAssembly() ?? typeof(ApplicationPaths).Assembly).GetName().Name)).FullName;
    }
}
