namespace RenneBex.Com
{
    /// <summary>
    /// Empty class; it exists only to carry documentation for the RenneBex.Com namespace.
    /// </summary>
    public class NamespaceDoc
    {
    }
}
