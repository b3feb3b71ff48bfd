/*
 * Sets up the Silverlight application: the Startup handler is attached before InitializeComponent
 * runs, and it makes a new MainPage the root visual.
 */
using System.Windows;

namespace Display
{
    public partial class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;

            this.InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }
    }
}
