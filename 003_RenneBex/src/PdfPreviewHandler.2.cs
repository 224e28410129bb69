/*
 * Previews a PDF by hosting an Acrobat ActiveX control inside the ShellFilePreview host. Load
 * stops with false in a 64-bit process, when the AcroPDF.PDF ProgID is not registered, or when the
 * control's OCX cannot be obtained. On success it sets the control's source and layout and adds
 * it, hidden and disabled, to the host. Show makes it visible and enabled and signals the host.
 * Unload, which Dispose also calls, disposes the control and clears the field.
 */
using System;
using System.Windows.Forms;

namespace RenneBex
{
    class PdfPreviewHandler : BasePreviewHandler
    {
        private AcroPDFWrapper m_AcroPdf;

        private ShellFilePreview m_Parent;

        protected override void Dispose(Boolean disposing)
        {
            this.Unload();
            base.Dispose(disposing);
        }

        public override Boolean Load(ICommonPreviewHandlerHost p_Parent, string p_Path, ItemIdList p_AbsolutePidl)
        {
            // A pointer size of 8 bytes means a 64-bit process, and the method returns before
            // base.Load, so nothing is recorded.
            if (IntPtr.Size == 8)
            {
                Log.LogDebugMessage("OCX control is not supported in 64bit applications");
                return false;
            }

            base.Load(p_Parent, p_Path, p_AbsolutePidl);

            m_Parent = p_Parent as ShellFilePreview;

            Type type = Type.GetTypeFromProgID("AcroPDF.PDF");
            if (type == null) return false;

            m_AcroPdf = new AcroPDFWrapper();

            m_AcroPdf.Dock = DockStyle.Fill;
            m_AcroPdf.Parent = m_Parent;

            m_AcroPdf.Enabled = false;
            m_AcroPdf.Visible = false;
            if (m_AcroPdf.Ocx == null) return false;

            // The URL fragment holds PDF open parameters: fit the page to the view and hide the
            // toolbar, status bar, messages and navigation panes.
            m_AcroPdf.Ocx.src = p_Path + "#view=Fit&pagemode=none&toolbar=0&statusbar=0&messages=0&navpanes=0";
            m_AcroPdf.Ocx.setLayoutMode("SinglePage");

            m_Parent.Controls.Add(m_AcroPdf);

            return true;
        }

        public override void Show()
        {
            if (m_AcroPdf != null)
            {
                m_AcroPdf.Show();
                m_AcroPdf.Enabled = true;

                m_Parent.OnAfterPreviewLoaded(new EventArgs());
            }
        }

        public override void Resize()
        {
        }

        public override void Unload()
        {
            if (m_AcroPdf != null)
            {
                m_AcroPdf.Dispose();
                m_AcroPdf = null;
            }
        }
    }

    internal class AcroPDFWrapper : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// This CLSID is passed to the AxHost base constructor, which uses it to pick the ActiveX
        /// class to host.
        /// </summary>
        private const string ACROBAT_CLSID = "ca8a9780-280d-11cf-a24d-444553540000";

        internal AcroPDFWrapper()
            : base(ACROBAT_CLSID)
        {
        }

        public RenneBex.Com.IAcroAXDocShim Ocx
        {
            get
            {
                // Forces the window handle to be created so the hosted control exists before
                // GetOcx is asked for it. The cast yields null if the object does not support
                // IAcroAXDocShim.
                if (!this.IsHandleCreated) { this.CreateHandle(); }
                return GetOcx() as RenneBex.Com.IAcroAXDocShim;
            }
        }
    }
}
