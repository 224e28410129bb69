/*
 * Represents a drive as a list item. Assigning Path sets the display text, asks the shell for the
 * drive's icon, and reads its total and available space. CompleteDetails later writes those
 * figures into subitems 1 to 3. It does this only when the owning list is a DriveList with at
 * least four shell columns. Refreshing the checked state reruns CompleteDetails.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using RenneBex.IO;

namespace RenneBex {
    [Serializable]
    public class DriveListItem : CustomFileListItem {

        private long totalBytes;
        private long availableBytes;

        public DriveListItem() {
        }

        public DriveListItem(string path)
            : base(path) {
            // Assigning through the overridden setter fills in the text, icon and space figures
            // for this path.
            Path = path;
        }

        public override string Path {
            get { return base.Path; }
            set {
                base.Path = value;
                Text = value;

                using (ShellBrowser sb = new ShellBrowser()) {
                    try {
                        sb.AbsoluteItemIdList = new ItemIdList(Path);
                        SetImageIndex(sb.IconNumber);
                    } catch(ArgumentNullException) {
                        // Fall back on the default folder icon
                        SetImageIndex(SystemImageListHelper.GetFolderIconNumber(false, SystemImageListSize.SmallIcons));
                        // Leaving here skips the disk-space query, so both byte counts keep their
                        // earlier values, zero on a new item.
                        return; // none of the following seems to succeed for the items that don't return an icon
                    }
                }

                // The space query runs with critical-error mode set to FailCriticalErrors, and
                // that scope ends when the query returns.
                using(new ChangeErrorMode(ErrorModes.FailCriticalErrors)) {
                    long total;
                    long free;
                    long user;
                    bool ok = ShellApi.NativeMethods.GetDiskFreeSpaceEx(value, out free, out total, out user);
                    // If the call fails, the previous totals are kept rather than overwritten.
                    if (ok) {
                        availableBytes = free;
                        totalBytes = total;
                    }
                }
            }
        }

		public long TotalBytes {
			get { return totalBytes; }
		}

		public long AvailableBytes {
			get { return availableBytes; }
		}

		public double AvailablePercent {
			get {
				// This guard avoids dividing by zero. For example, 25 of 100 bytes free gives
				// 25.0, and a total of 0 gives 0.0.
				if( TotalBytes > 0 ) {
					return ((double)AvailableBytes / TotalBytes) * 100;
				} else {
					return 0.0;
				}
			}
		}

        public override void AcquireImageIndecesViaThreadPool() {
            // Drives already have their icons acquired right away so no need to retrieve them
        }

        public override void CompleteDetails(CysarenBaseShellListView listView) {
            DriveList driveList = listView as DriveList;
            // At least four columns are required because subitems 1 to 3 are written below, after
            // strainItem pads the collection.
            if (driveList != null && driveList.NumShellColumns >= 4) {
                // Build the subitems
                strainItem(driveList);
                if (listView.CheckBoxes) {
                    listView.BeginInvoke(new MethodInvoker(UpdateCheckState));
                }
                SubItems[1].Text
                        = ShellApi.NativeMethods.FormatByteSize(TotalBytes, false);
                SubItems[2].Text
                        = ShellApi.NativeMethods.FormatByteSize(AvailableBytes, false);
                // For example, 37.26 is formatted as "37.3%".
                SubItems[3].Text = string.Format(CultureInfo.CurrentCulture, "{0:0.0}%", AvailablePercent);

                // Update the column info
                ColumnInfoAvailable = true;
            }
        }

		internal override void strainItem(CysarenBaseShellListView listView) {
			// This only pads with empty strings and never removes extra subitems.
			while (SubItems.Count < listView.NumShellColumns) {
				SubItems.Add(string.Empty);
			}
		}

		internal override void RefreshThisChecked() {
			CompleteDetails(ListView as CysarenBaseShellListView);
		}

		internal override void RefreshThisChecked(int itemIndex) {
			// The index is ignored, and the whole row is recomputed.
			RefreshThisChecked();
		}

		private void UpdateCheckState() {
			RefreshCheckState();
		}

    }
}
