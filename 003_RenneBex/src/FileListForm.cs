/*
 * Declares a form with a nested file list that sets up its columns once its window handle exists
 * and ignores full refresh requests.
 */
using System;
using System.Windows.Forms;

namespace RenneBex
{
    internal class FileListForm : Form
    {
        private class ColumnedFileList : FileList
        {
            protected override void OnHandleCreated(EventArgs e)
            {
                base.OnHandleCreated(e);

                // Initialise the columns
                InitColumns();
            }

            /// <summary>
            /// Empty override, so a full refresh does nothing for this list.
            /// </summary>
            public override void FullRefresh() { }
        }
    }
}
