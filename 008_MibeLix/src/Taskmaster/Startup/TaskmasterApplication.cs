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
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnDispatcherUnhandledException(object msg, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnAppDomainUnobservedTaskException(object msg, System.Threading.Tasks.UnobservedTaskExceptionEventArgs args)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnAppDomainUnhandledException(object msg, UnhandledExceptionEventArgs args)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool HandleException(Exception exception, string memberName)
        {
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        public void LoadComponents()
        {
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
