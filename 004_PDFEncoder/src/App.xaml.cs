using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace PDFEncoder
{
    public partial class App : Application
    {

        /// Initializes the singleton application object.  This is the first line of authored code
        /// executed, and as such is the logical equivalent of main() or WinMain().
        public App()
        {
            // Startup, Exit and UnhandledException are wired before InitializeComponent, and all
            // three are raised only after this constructor returns.
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            this.InitializeComponent();
        }

        // Code to execute when the application is lauched
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Load the main control here
            this.RootVisual = new MainPage();
        }

        // Code to execute when the application is closing
        private void Application_Exit(object sender, EventArgs e)
        {

        }

        // Code to execute if an unhandled exception is caught
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // If the app is running outside of the debugger then report the exception using
            // the browser's exception mechanism. On IE this will display it a yellow alert 
            // icon in the status bar and Firefox will display a script error.
            if (!System.Diagnostics.Debugger.IsAttached)
            {

                // NOTE: This will allow the application to continue running after an exception has been thrown
                // but not handled. 
                e.Handled = true;
                // Reporting is deferred to the dispatcher so it runs after this handler returns,
                // while Handled set above keeps the application running.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }
        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            // Any exception raised while reporting is swallowed, so the report itself cannot come
            // back into the unhandled-exception handler.
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // The message goes inside a double-quoted script string, so double quotes become
                // single quotes and CRLF pairs become the two characters \n.
                errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", @"\n");

                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
