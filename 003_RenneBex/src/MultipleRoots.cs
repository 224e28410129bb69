/*
 * None is an alias for SingleRoot, so the two compare equal with the value 0.
 */
namespace RenneBex
{
    public enum MultipleRoots
    {
        SingleRoot = 0,
        None = SingleRoot,
        MultipleRoots = 1
    }
}
