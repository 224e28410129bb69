// The program's on-screen notices (missing from the tree, written from its callers in FileSystemHelper).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace LibTaskmaster
{
    public static class TMStatic
    {
        public static readonly Hud HUD = new Hud();
    }

    /// <summary> The notices shown over the main window. </summary>
    public class Hud
    {
        public readonly Snackbar Snack = new Snackbar();
    }

    public class Snackbar
    {
        /// <summary> Shows the text over the main window for a few seconds; callable from any thread. </summary>
        public void Message(string d)
            => Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Application.Current.MainWindow == null) return;
                var f = new Popup
                {
                    PlacementTarget = Application.Current.MainWindow,
                    Placement = PlacementMode.Center,
                    Child = new Border { Padding = new Thickness(12, 6, 12, 6), Background = SystemColors.InfoBrush, Child = new TextBlock { Text = d, Foreground = SystemColors.InfoTextBrush } },
                    IsOpen = true
                };
                var n = new DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
                n.Tick += (s, e) => { n.Stop(); f.IsOpen = false; };
                n.Start();
            }));
    }
}
