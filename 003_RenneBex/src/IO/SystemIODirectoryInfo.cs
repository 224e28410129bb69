using System.IO;

namespace RenneBex.IO
{
    /// <summary>
    /// IDirectoryInfo over System.IO.DirectoryInfo.
    /// </summary>
    internal class SystemIODirectoryInfo : IDirectoryInfo
    {
        private readonly DirectoryInfo m_DirectoryInfo;

        /// <summary>For derived classes that hold their own directory object.</summary>
        protected SystemIODirectoryInfo()
        {
        }

        public SystemIODirectoryInfo(DirectoryInfo directoryInfo)
        {
            m_DirectoryInfo = directoryInfo;
        }
    }
}
