/*
 * Holds the main window of the task application. The constructor builds the XAML-defined content,
 * and closing the window cancels the keep-alive token source, if one exists, before the base close
 * handling runs. A pipe name specific to the machine and user is computed once per process and
 * shared by all instances.
 */
using System;
using System.Threading;
using System.Windows;

namespace Taskmaster.Ui
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Joins machine name, user name and a fixed suffix with hyphens: machine "PC1" and user
        /// "ann" give "PC1-ann-BravoLia-TaskMaster", so each user on each machine gets a distinct
        /// name.
        /// </summary>
        private static readonly string PipeName = string.Format("{0}-{1}-{2}", Environment.MachineName, Environment.UserName, "BravoLia-TaskMaster");
        /// <summary>
        /// Stays null until something assigns it, which is why the close path cancels it with a
        /// null-conditional call.
        /// </summary>
        CancellationTokenSource _keepAlive;
        private bool _FileClearUnlocked;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MainWindow()
        {
            // Loads the XAML-defined controls, so it must run before any named element is used.
            InitializeComponent();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnSourceInitialized(EventArgs msg)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AddButtonClickedHandler(object msg, RoutedEventArgs args)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AddSplitButtonClickedHandler(object msg, RoutedEventArgs args)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DelButtonClickedHandler(object msg, RoutedEventArgs args)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void TerminateButtonClickedHandler(object msg, RoutedEventArgs args)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CreateTestJobs()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnClosing(System.ComponentModel.CancelEventArgs msg)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnClosed(EventArgs msg)
        {
            // Cancelling before base.OnClosed signals token listeners before the Closed event is
            // raised.
            _keepAlive?.Cancel();
            base.OnClosed(msg);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void TestButtonClickedHandler(object msg, RoutedEventArgs args)
        {
        }
    }
}
