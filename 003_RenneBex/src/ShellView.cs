using System;

namespace RenneBex {
    /// <summary>
    /// Provides data for the LoadPreview event.
    /// </summary>
    public class LoadPreviewEventArgs : EventArgs {
        /// <summary>
        /// Path has no setter and nothing in this class assigns _path, so it stays null here.
        /// </summary>
        private string _path;

        /// <summary>
        /// The physical path of the item.
        /// </summary>
        public string Path {
            get {
                return _path;
            }
        }
        private bool _loadThumbnail;

        /// <summary>
        /// If true return the Windows Thumbnail as a Preview else return a Preview Image if the item is previewable.
        /// </summary>
        public bool LoadThumbnail {
            get {
                return _loadThumbnail;
            }
            set {
                _loadThumbnail = value;
                if (value) {
                    // Setting LoadThumbnail to true overwrites any chosen handler with Guid.Empty,
                    // not null, so a later check for "no handler" must test for Guid.Empty as well
                    // as null. Setting it to false leaves the identifier as it was.
                    _previewHandlerGuid = System.Guid.Empty;
                }
            }
        }
        /// <summary>
        /// Null means no registered handler was chosen. This differs from Guid.Empty, which the
        /// LoadThumbnail setter stores.
        /// </summary>
        private System.Guid? _previewHandlerGuid = null;

        /// <summary>
        /// Set the PreviewHandler by registered handler's Guid
        /// </summary>
        public System.Guid? PreviewHandlerGuid {
            get {
                return _previewHandlerGuid;
            }
            set {
                _previewHandlerGuid = value;
            }
        }
        private IShellPreviewHandler _customPreviewHandler;

        public IShellPreviewHandler CustomPreviewHandler {
            get {
                return _customPreviewHandler;
            }
            set {
                _customPreviewHandler = value;
            }
        }
    }
    public delegate void DrawToolBarButtonEventHandler(
        object sender,
        DrawToolBarButtonEventArgs e);
}
