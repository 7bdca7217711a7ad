/*
 * Records at startup whether the first command-line argument is "-isDesktopServer", keeping that
 * as a flag on the application, and shows one message box per exception in the chain of any
 * unhandled dispatcher exception.
 */
using System;
using System.Windows;

namespace fennevia.AFM.ServerAdmin
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public bool IsDesktopServer
        {
            get;
            set;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Only the first argument is compared, exactly and case-sensitively; any later
            // arguments are ignored.
            if (e.Args != null && e.Args.Length > 0 && e.Args[0] == "-isDesktopServer")
            {
                this.IsDesktopServer = true;
            }
            else
            {
                this.IsDesktopServer = false;
            }
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Exception ex = e.Exception;

            // An exception wrapping one inner exception produces two boxes, outer message first.
            while (ex != null)
            {
                MessageBox.Show(String.Format("An error has occurred while starting the AFM Server Administrator.\n\n{0}", ex.Message), "AFM Server Admin");
                ex = ex.InnerException;
            }
        }
    }
}
