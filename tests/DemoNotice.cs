using System;
using System.Windows.Forms;
using Xunit;

// The demo notices are modal message boxes on the test's own thread: one WinForms thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alleza.Tests
{
    /// <summary>
    /// Runs a call that shows the demo notice and presses the notice's OK button, as a user would,
    /// from a timer on the test's own thread. Fails when no notice was shown.
    /// </summary>
    static class DemoNotice
    {
        public static T PressOk<T>(Func<T> call)
        {
            int nPressed = 0;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms)
                    foreach (Control control in form.Controls)
                        if (control is Button && control.Text == "OK")
                        {
                            ((Button)control).PerformClick();
                            nPressed++;
                            return;
                        }
            };
            timer.Start();
            try
            {
                T result = call();
                Assert.True(nPressed > 0, "the demo notice was not shown");
                return result;
            }
            finally
            {
                timer.Dispose();
            }
        }
    }
}
