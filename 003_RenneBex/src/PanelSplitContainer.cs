/*
 * A split container with one control per panel. Each Add call sets that panel's minimum size from
 * the control's minimum width. When the height changes, the first child of each panel is centred
 * vertically with top padding. DPI scaling scales the minimums and both panels itself, then moves
 * the splitter to the width of the first control in Panel1.
 */
namespace RenneBex
{
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing;
	using WindowNative;

	[
	ToolboxItem(false)
	]
	internal class PanelSplitContainer : SplitContainer
	{
		public PanelSplitContainer()
		{
		}

		public void AddToPanel1(Control e)
		{
			Panel1.Controls.Add(e);
			Panel1MinSize = e.MinimumSize.Width;
		}

		public void AddToPanel2(Control e)
		{
			Panel2.Controls.Add(e);
			Panel2MinSize = e.MinimumSize.Width;
		}

		protected override void SetBoundsCore(int t, int l, int w, int h, BoundsSpecified bs)
		{
			int height = Height;
			base.SetBoundsCore(t, l, w, h, bs);
			if (h != height)
			{
				if (Panel1.Controls.Count > 0)
				{
					// Half the spare height becomes top padding: a 30-pixel container with a
					// 20-pixel child gets 5.
					Panel1.Padding = new Padding(0, (Height - Panel1.Controls[0].Height) / 2, 0, 0);
				}
				if (Panel2.Controls.Count > 0)
				{
					Panel2.Padding = new Padding(0, (Height - Panel2.Controls[0].Height) / 2, 0, 0);
				}
			}
		}

		/// <summary>
		/// With this false, the base does not scale children, so ScaleControl scales both panels
		/// itself.
		/// </summary>
		protected override bool ScaleChildren
		{
			get
			{
				return false;
			}
		}

		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			SuspendLayout();
			try
			{
				Panel1MinSize = (int)(Panel1MinSize * factor.Width);
				Panel2MinSize = (int)(Panel2MinSize * factor.Width);
				Panel1.Scale(factor);
				Panel2.Scale(factor);
				base.ScaleControl(factor, specified);
				SplitterDistance = Panel1.Controls[0].Width;
			}
			finally
			{
				ResumeLayout();
			}
		}
	}
}
