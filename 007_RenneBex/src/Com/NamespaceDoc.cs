namespace RenneBex.Com
{
    /// <summary>
    /// Holds no members; it only marks the RenneBex.Com namespace.
    /// </summary>
    public class NamespaceDoc
    {
    }
}
