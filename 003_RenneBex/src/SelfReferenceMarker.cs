/*
 * An empty marker type closed over the self-referencing generic base.
 */
namespace RenneBex
{
	internal class SelfReferenceMarker
		: SelfReferencingBase<SelfReferenceMarker>
	{
	}
}
