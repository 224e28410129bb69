/*
 * Formats a thread's id, name and apartment state into one culture-independent line for debug
 * output.
 */
namespace RenneBex
{
	using System.Threading;
	using System.Globalization;

	public static partial class ExtensionMethods
	{
		internal static string GetDebugInfo(this Thread lThread)
		{
			// An unnamed thread prints as "<null>", and the State field holds the apartment state.
			return string.Format(CultureInfo.InvariantCulture, @"ThreadID={0}; Name=""{1}""; State={2}", lThread.ManagedThreadId, lThread.Name??"<null>", lThread.GetApartmentState());
		}
	}
}
