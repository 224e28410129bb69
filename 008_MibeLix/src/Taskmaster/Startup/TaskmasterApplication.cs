using System;
using System.Windows;

namespace Taskmaster.Startup
{
    public class TaskmasterApplication : Application
    {
        string _cmdline;
        int _invocationCounter;
        bool _fileinputs;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnStartup(StartupEventArgs msg)
        {
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += OnAppDomainUnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;
            base.OnStartup(msg);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnDispatcherUnhandledException(object msg, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args)
        {
            args.Handled = HandleException(args.Exception, nameof(OnDispatcherUnhandledException));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnAppDomainUnobservedTaskException(object msg, System.Threading.Tasks.UnobservedTaskExceptionEventArgs args)
        {
            if (HandleException(args.Exception, nameof(OnAppDomainUnobservedTaskException)))
                args.SetObserved();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnAppDomainUnhandledException(object msg, UnhandledExceptionEventArgs args)
        {
            // The runtime ends the process after this event; the exception can only be logged.
            HandleException(args.ExceptionObject as Exception, nameof(OnAppDomainUnhandledException));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool HandleException(Exception exception, string memberName)
        {
            LibTaskmaster.Log.Error("[APP]", memberName, LibTaskmaster.LogLevel.Error, LibTaskmaster.LogText.Prepare("Unhandled exception. " + exception), exception);
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        public void LoadComponents()
        {
            // The main window's XAML, as the build compiles it.
            StartupUri = new Uri("src/Taskmaster/Ui/MainWindow.xaml", UriKind.Relative);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThread]
        public static void Main()
        {
            TaskmasterApplication app = new TaskmasterApplication();
            app.LoadComponents();
            app.Run();
        }
    }
}
