namespace RenneBex
{
    partial class Resources
    {
        /// <summary>
        /// Holds the result of a GUI work item for its completed event args.
        /// </summary>
        internal sealed class Ⴈ
        {
            internal object Ⴃ;
        }
    }
}
