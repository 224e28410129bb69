/*
 * Names two sort directions, stored as opposite signs of one integer.
 */
using System;

namespace RenneBex
{
    [Flags]
    public enum ViewSortDirection : int
    {
        Ascending = 1,
        Descending = -1,
    }
}
