using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;

namespace RenneBex {
static class CommonHelpFunctions {

   /// <summary>
   /// A 1x1 bitmap gives a Graphics object for measuring without a window. It is kept for the
   /// process lifetime.
   /// </summary>
   private static Bitmap bmp = new Bitmap(1, 1);
   private static Graphics g = Graphics.FromImage(bmp);

   /// <summary>
   /// The typographic format drops the extra padding that the default format adds, so widths fit
   /// the glyphs more tightly.
   /// </summary>
   private static StringFormat stringFormat = new StringFormat(StringFormat.GenericTypographic);

   /// <summary>
   /// Measures the width of a string.
   /// </summary>
   /// <param name="pText">The text</param>
   /// <param name="pFont">The font for width calculation</param>
   /// <returns></returns>
   public static int GetTextWidth(string pText, Font pFont)
   {
      // Measures as one line, with no layout width limit.
      SizeF size = g.MeasureString(pText, pFont, new PointF(0, 0), stringFormat);
      // Rounds to nearest with ties to even, so 12.5 becomes 12 and 13.5 becomes 14.
      return Convert.ToInt32(size.Width);
   }

   /// <summary>
   /// Returns a number of pixels scaled by the Dpi setting of the display device.
   /// </summary>
   /// <param name="pPixels"></param>
   /// <returns></returns>
   public static int ScaledPixels(int pPixels)
   {
      // 96 DPI is the unscaled baseline. For example, 16 px at 144 DPI gives 24, and 10 px at 120
      // DPI gives 12.5, truncated to 12.
      return (int)(pPixels * g.DpiX / 96);
   }

   /// <summary>
   /// Checks if we're in Visual Studio Designmode
   /// </summary>
   /// <returns></returns>
   internal static bool IsDesignMode()
   {
      bool retVal = false;
      // Checked first because it needs no process lookup.
      if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
         return true;

      // The process-name test also catches designer-hosted code where UsageMode reports runtime.
      // The Process handle is disposed at once.
      using (Process process = Process.GetCurrentProcess())
      {
         retVal = process.ProcessName.ToLowerInvariant().Contains("devenv");
      }
      return retVal;
   }
}
}
