/*
 * Names folder view layouts, each with a fixed integer value.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace RenneBex
{
    public enum FolderViewMode
    {
            /// <summary>
            /// The only negative value.
            /// </summary>
            Auto = -1,
            /// <summary>
            /// No layout chosen yet.
            /// </summary>
            Unknown = 0,
            Icon = 1,
            SmallIcon = 2,
            List = 3,
            Details = 4,
            Thumbnail = 5,
            Tile = 6,
            /// <summary>
            /// No member has the value 7, so casting 7 to this enum gives an unnamed value.
            /// </summary>
            Content = 8
    }
}
