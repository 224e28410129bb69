/*
 * Holds the parameters of one thumbnail request, including its callback and caller state.
 */
using System.Drawing;

namespace RenneBex
{
	internal class ThumbnailRequest
	{
		public GetThumbnailCallback ThumbnailCallback;
		public object UserState;
		public Size ThumbnailSize;
		public ItemIdList Pidl;
		public bool ForceRefresh;
	}
}
