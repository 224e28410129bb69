/*
 * Hosts a file list that sets up its columns once its window handle exists and ignores full
 * refreshes.
 */
using System;
using System.Windows.Forms;

namespace RenneBex
{
    class FileListHost : Form
    {
        class ColumnInitializingFileList : FileList
        {
            protected override void OnHandleCreated(EventArgs e)
            {
                base.OnHandleCreated(e);
                InitColumns();
            }
			/// <summary>
			/// Empty override, so full refreshes do nothing here.
			/// </summary>
			public override void FullRefresh()
			{
			}
        }
    }
}
