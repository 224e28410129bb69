/*
 * A hidden native window receives shell change notification messages and forwards them to its
 * ShellChangeNotifier. The handle is created in the constructor, so messages can arrive as soon as
 * the window is built. Dispose sets a flag that makes WndProc ignore later messages before the
 * handle is removed.
 */
using System.Windows.Forms;

namespace RenneBex
{
    sealed class ChangeNotifierCallBackForm : NativeWindow
    {
        #region Fields (2) 

        private ShellChangeNotifier ChangeNotifier;
        private bool isDisposing;

        #endregion Fields 

        #region Constructors (1) 

        public ChangeNotifierCallBackForm(ShellChangeNotifier c)
        {
            ChangeNotifier = c;
            this.CreateHandle(new CreateParams { Caption = "" });
        }

        #endregion Constructors 

        #region Methods (2) 

        // Protected Methods (1) 

        protected override void WndProc(ref Message message)
        {
            // The early return also skips base.WndProc, so after Dispose no message reaches
            // default handling.
            if (isDisposing) return;
            switch (message.Msg)
            {
                case 2011: // shell change notification message
                    ChangeNotifier.MessageReceived(ref message);
                    break;
            }
            base.WndProc(ref message);
        }

        // Public Methods (1) 

        public void Dispose()
        {
            isDisposing = true;
            // DestroyHandle destroys the window, while ReleaseHandle only detaches this object
            // from the handle without destroying it.
            if (OSVersion.IsWindows) base.DestroyHandle(); else base.ReleaseHandle();
        }

        #endregion Methods 
    }
}
