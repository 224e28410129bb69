/*
 * Declares an empty internal view class derived from ShellItemBase over itself.
 */
namespace RenneBex
{
    using System.Collections.Generic;

    internal class DetailsView
        : ShellItemBase< DetailsView >
    {
        public DetailsView()
        {
        }
    }
}
