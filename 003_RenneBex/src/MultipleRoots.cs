namespace RenneBex
{
    public enum MultipleRoots
    {
        SingleRoot = 0,
        MultipleRoots = 1
    }
}
