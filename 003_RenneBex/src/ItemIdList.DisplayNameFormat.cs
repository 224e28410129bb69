namespace RenneBex
{
    public partial class ItemIdList
    {
        /// <summary>
        /// Forms of an item's display name (the SHGDN_* values).
        /// </summary>
        public enum DisplayNameFormat
        {
            /// <summary>The name as the shell displays it (SHGDN_NORMAL).</summary>
            NormalDisplay = 0x0000,
            /// <summary>The name the shell parses back to the item (SHGDN_FORPARSING).</summary>
            ForParsing = 0x8000
        }
    }
}
