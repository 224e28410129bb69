/*
 * Wraps the untyped directory-info object returned by the reflected CreateDirectory call.
 */
namespace RenneBex.IO
{
	internal class AlphaFSDirectoryInfo : SystemIODirectoryInfo, IDirectoryInfo
	{
		private object m_DirInfo;

		public AlphaFSDirectoryInfo(object alphaFSDirectoryInfo)
		{
			m_DirInfo = alphaFSDirectoryInfo;
		}
	}
}
