/*
 * Lets a control paint a picture of itself and supply a parent window handle while it runs inside
 * a process whose name contains devenv. In that mode a fully transparent Form stands in for the
 * control: Paint sizes the form to the control, renders it into a bitmap and draws that bitmap
 * onto the given Graphics. ParentHandle returns the form's handle in that mode and the control's
 * own handle otherwise. Outside that mode Paint does nothing.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace RenneBex.Controls.Design
{
    class OffScreenHelper
    {
        private Form m_Form;

        private Control m_Control;

        private bool m_DesignMode;

        public OffScreenHelper(Control control)
        {
            this.m_Control = control;
            Process currentProcess = Process.GetCurrentProcess();
            // The process name is lower-cased first, so the match ignores case.
            this.m_DesignMode = currentProcess.ProcessName.ToLowerInvariant().Contains("devenv");
            if (this.m_DesignMode)
            {
                // Opacity 0 keeps the helper form invisible while it still has a window handle and
                // can be rendered.
                this.m_Form = new Form();
                (this.m_Form as Form).Opacity = 0.0;
            }
        }

        public void Paint(Graphics graphics)
        {
            if (this.m_DesignMode)
            {
                this.m_Form.ClientSize = new Size(this.m_Control.Width, this.m_Control.Height);
                // num and num2 are the form's non-client width and height, and num3 is half of the
                // horizontal border. For example, with num 16 and num2 39, num3 is 8 and the
                // bitmap is drawn at (-8, -31), which shifts the frame so the client area lands
                // near the origin.
                int num = this.m_Form.Width - this.m_Form.ClientRectangle.Width;
                int num2 = this.m_Form.Height - this.m_Form.ClientRectangle.Height;
                int num3 = num / 2;
                Bitmap bitmap = new Bitmap(this.m_Form.Width, this.m_Form.Height, graphics);
                this.m_Form.DrawToBitmap(bitmap, new Rectangle(0, 0, this.m_Form.Width - num3, this.m_Form.Height - num3));
                graphics.DrawImage(bitmap, new Point(num3 - num, num3 - num2));
            }
        }

        public Control Control
        {
            get
            {
                return this.m_Control;
            }
            set
            {
                this.m_Control = value;
            }
        }

        public IntPtr ParentHandle
        {
            get
            {
                if (this.m_DesignMode)
                {
                    return this.m_Form.Handle;
                }
                return this.m_Control.Handle;
            }
        }
    }
}
