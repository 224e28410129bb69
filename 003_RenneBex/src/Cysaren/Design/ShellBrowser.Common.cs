/*
 * Design-time helpers for editing flag enums as a checked drop-down in the property grid.
 * EnumFlagsEditor converts the incoming value to the property's enum type and fills an
 * EnumFlagListBox with one EnumItem per member. After the drop-down closes, it returns the OR of
 * the checked values. ControlSnapshot holds a target control and, optionally, an invisible Form
 * that stands in for it when painting and when a handle is needed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Cysaren.Design
{
	class EnumItem
	{
		private int _v;
		private string _k;

		public EnumItem(string pName, int pValue)
		{
			_k = pName;
			_v = pValue;
		}

		/// <summary>
		/// The CheckedListBox shows this name as the entry's text.
		/// </summary>
		public override string ToString()
		{
			return _k;
		}

		/// <summary>Gets the numeric value of the item.</summary>
		/// <returns>The numeric value of the item.</returns>
		public int GetValue()
		{
			return _v;
		}
	}

	[ToolboxItem(false)]
	class EnumFlagListBox : CheckedListBox
	{
		public EnumFlagListBox() : base()
		{
			this.CheckOnClick = true;
		}

		public void PopulateItems(Enum e)
		{
			this.Items.Clear();

			// Each member is parsed back to an enum value, converted to int, and checked when
			// HasFlag is true. For example, a current value of 3 checks members 1 and 2, and also
			// any member equal to 0, because HasFlag with zero is always true.
			string[] nms = Enum.GetNames(e.GetType());

			for (int i = 0; i < nms.Length; i++)
			{
				var nm = nms[i];
				var en = (Enum)Enum.Parse(e.GetType(), nm);
				var iv = (int)Convert.ChangeType(en, typeof(int), CultureInfo.InvariantCulture);

				this.Items.Add(new EnumItem(nm, iv), e.HasFlag(en));
			}
		}

		/// <summary>
		/// ORs the values of the checked entries, so checking 1 and 2 gives 3, and checking nothing
		/// gives 0.
		/// </summary>
		public int GetCheckedValue()
		{
			int iv = 0;

			foreach (EnumItem kvp in this.CheckedItems)
			{
				iv |= kvp.GetValue();
			}

			return iv;
		}
	}

	class EnumFlagsEditor : UITypeEditor
	{
		/// <summary>
		/// A single list box is reused across edits; PopulateItems clears it before each fill.
		/// </summary>
		EnumFlagListBox m_PropListEditor;

		public EnumFlagsEditor() : base()
		{
			m_PropListEditor = new();
			m_PropListEditor.BorderStyle = BorderStyle.None;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			var edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

			// Returns null when there is no property descriptor or no editor service.
			if (context is not { PropertyDescriptor: not null } || edSvc is null)
			{
				return null;
			}

			Enum e = (Enum)Convert.ChangeType(value, context.PropertyDescriptor.PropertyType, CultureInfo.InvariantCulture);

			this.m_PropListEditor.PopulateItems(e);

			// DropDownControl blocks until the drop-down closes, so the checked state read next
			// holds the user's choices.
			edSvc.DropDownControl(this.m_PropListEditor);

			// The result is an int, not a value of the property's enum type.
			return this.m_PropListEditor.GetCheckedValue();
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}
	}

	class ControlSnapshot
	{
		readonly Form fLyr;

		Control fCtl;
		bool UseLyr;

		public ControlSnapshot(Control pCtl, bool UseForm)
		{
			fCtl = pCtl;
			UseLyr = UseForm;

			// Without the form layer, fLyr stays null and only the target control is used.
			if (!UseLyr)
			{
				return;
			}

			this.fLyr = new();
			this.fLyr.Opacity = 0;
		}

		public void PaintSnapshot(object sender, PaintEventArgs e)
		{
			if (!this.UseLyr)
			{
				return;
			}

			this.fLyr.ClientSize = new Size(this.fCtl.Width, this.fCtl.Height);

			// Border sizes are outer size minus client size. For example, a width 16 larger than
			// the client gives iOffset 8, so the image is drawn at x = 8 - 16 = -8.
			var iBorderX = this.fLyr.Width - this.fLyr.ClientRectangle.Width;
			var iBorderY = this.fLyr.Height - this.fLyr.ClientRectangle.Height;
			var iOffset = iBorderX / 2;

			using (var bmp = new Bitmap(this.fLyr.Width, this.fLyr.Height, e.Graphics))
			{
				this.fLyr.DrawToBitmap(bmp, new Rectangle(0, 0, this.fLyr.Width - iOffset, this.fLyr.Height - iOffset));
				e.Graphics.DrawImage(bmp, iOffset - iBorderX, iOffset - iBorderY);
			}
		}

		public Control GetTargetControl()
		{
			return fCtl;
		}

		public void SetTargetControl(Control value)
		{
			fCtl = value;
		}

		public IntPtr GetHandle()
		{
			// Hands out the layer form's handle when it is in use, otherwise the control's own
			// handle.
			return this.UseLyr ? this.fLyr.Handle : this.fCtl.Handle;
		}
	}
}
