/*
 * Event data for custom-draw notifications. It carries the Graphics, the bounds and the drawing
 * stage, plus a writable DrawDefault flag. DrawToolBarButtonEventArgs adds the toolbar button and
 * its state.
 */
using System;
using System.Drawing;

namespace RenneBex
{
	public class CustomDrawEventArgs : EventArgs
	{
		readonly Rectangle fRct;
		readonly CustomDrawStage fStg;
		readonly Graphics fGfx;

		bool fDef;

		public CustomDrawEventArgs(Graphics pGraphics, Rectangle pRect, CustomDrawStage pStage)
			: base()
		{
			this.fGfx = pGraphics;
			this.fStg = pStage;

			// DrawDefault starts true, so a handler that leaves it untouched keeps it set.
			this.fDef = true;
			this.fRct = pRect;
		}

		public Rectangle Rectangle
		{
			get { return this.fRct; }
		}
		public CustomDrawStage Stage
		{
			get { return this.fStg; }
		}
		public bool DrawDefault
		{
			get { return this.fDef; }
			set { this.fDef = value; }
		}
		public Graphics Graphics
		{
			get { return this.fGfx; }
		}
	}

	public class DrawToolBarButtonEventArgs : CustomDrawEventArgs
	{
		readonly CustomDrawState fSta;
		readonly Win32ToolBarButton fBut;

		/// <summary>
		/// Passes the drawing data to the base class and keeps the button and state as read-only
		/// fields.
		/// </summary>
		public DrawToolBarButtonEventArgs(Win32ToolBarButton pButton, Graphics pGraphics, Rectangle pRect, CustomDrawStage pStage, CustomDrawState pState) : base(pGraphics, pRect, pStage) {
			this.fBut = pButton;
			this.fSta = pState;
		}

		public Win32ToolBarButton Button
		{
			get { return this.fBut; }
		}
		public CustomDrawState State
		{
			get { return this.fSta; }
		}
	}
}
