using System;
using System.Drawing;

namespace RenneBex
{
	/// <summary>
	/// A button of a <see cref="Win32ToolBar"/>. Changes are passed on to the native toolbar
	/// while the button belongs to one whose handle exists.
	/// </summary>
	public class Win32ToolBarButton
	{
		/// <summary>
		/// Mask bits of TBBUTTONINFO (TBIF_*).
		/// </summary>
		[Flags]
		public enum TBIF
		{
			TBIF_IMAGE = 0x1,
			TBIF_TEXT = 0x2,
			TBIF_STATE = 0x4,
			TBIF_STYLE = 0x8,
			TBIF_LPARAM = 0x10,
			TBIF_COMMAND = 0x20,
			TBIF_SIZE = 0x40,
			TBIF_BYINDEX = unchecked((int)0x80000000)
		}

		private string m_Text = string.Empty;
		private string m_ToolTipText = string.Empty;
		private ToolBarButtonStyle m_Style = ToolBarButtonStyle.PushButton;
		private bool m_Visible = true;
		private bool m_Enabled = true;

		internal Win32ToolBar Parent;

		public string Text
		{
			get { return m_Text; }
			set
			{
				m_Text = value ?? string.Empty;
				Update();
			}
		}

		public string ToolTipText
		{
			get { return m_ToolTipText; }
			set { m_ToolTipText = value ?? string.Empty; }
		}

		public ToolBarButtonStyle Style
		{
			get { return m_Style; }
			set
			{
				m_Style = value;
				Update();
			}
		}

		public bool Visible
		{
			get { return m_Visible; }
			set
			{
				m_Visible = value;
				Update();
			}
		}

		public bool Enabled
		{
			get { return m_Enabled; }
			set
			{
				m_Enabled = value;
				Update();
			}
		}

		public object Tag { get; set; }

		/// <summary>
		/// The bounds of the button in the toolbar; empty while it is hidden or not on a toolbar.
		/// </summary>
		public Rectangle Rectangle
		{
			get
			{
				if (Parent == null || !Parent.IsHandleCreated)
					return Rectangle.Empty;
				RECT rect = new RECT();
				// TB_GETITEMRECT, by index; a hidden button leaves the rectangle empty.
				WindowNative.NativeMethods.SendMessage(Parent.Handle, 0x400 + 29, Parent.Buttons.IndexOf(this), ref rect);
				return Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom);
			}
		}

		private void Update()
		{
			if (Parent != null)
				Parent.UpdateButton(this);
		}
	}
}
