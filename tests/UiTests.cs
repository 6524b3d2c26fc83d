/*
 * Each dialog test runs the program's entry point in-process on an STA thread inside a temporary
 * folder. It watches Application.Idle for the first visible form, records that form's title and
 * label texts, and hands the form to a callback that must close it. Two tests check which dialog
 * each -ui mode opens and that OK stores the media pool in the folder's options file. A third test
 * checks that a host with an empty address takes its language from the UI culture and its options
 * from the local file, and that it refuses login queries.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using Xunit;

namespace SystemBuilder.Tests
{
    /// <summary>The UI modes through Main, in-process on an STA thread, and the UI's host object.</summary>
    public class UiTests
    {
        /// <summary>Runs Main in folder; answer gets the dialog that opens and closes it. Returns the
        /// dialog's title and label texts.</summary>
        private static string ShowDialog(TestFolder folder, Action<Form> answer, params string[] args)
        {
            // Both are written on the worker thread and read only after Join returns, which orders
            // the writes before the reads.
            string shown = null;
            Exception error = null;
            var thread = new Thread(() =>
            {
                // The handler is declared first as null so that the lambda can refer to itself and
                // unsubscribe.
                EventHandler idle = null;
                idle = (s, e) =>
                {
                    // Idle fires many times while the message loop waits, so until a form is
                    // visible the handler does nothing and waits for a later Idle.
                    Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
                    if (form == null)
                    {
                        return;
                    }
                    // The handler unsubscribes before answering so that no later Idle records or
                    // answers a second form.
                    Application.Idle -= idle;
                    shown = form.Text + "\n" + string.Join("\n", form.Controls.OfType<Label>().Select(l => l.Text));
                    answer(form);
                };
                Application.Idle += idle;
                try
                {
                    // An exception on this thread would not fail the test, so it is kept and
                    // asserted after Join.
                    typeof(SystemBuilderService).Assembly.EntryPoint.Invoke(null, new object[] { args });
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            // Main resolves its files against the current folder, which is shared by the whole
            // process, so it is always restored in finally, even on timeout.
            string before = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder.Path;
            try
            {
                // Windows Forms needs an STA thread, and the apartment must be set before Start.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                // If the callback never closes the dialog, the test fails after 60 seconds instead
                // of hanging.
                Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the dialog did not close");
            }
            finally
            {
                Environment.CurrentDirectory = before;
            }
            Assert.Null(error);
            Assert.Equal(0, Environment.ExitCode);
            return shown;
        }

        private static void Cancel(Form form) => ((Button)form.CancelButton).PerformClick();

        [Fact]
        public void UiModesOpenTheirDialog()
        {
            var folder = new TestFolder();

            string wizard = ShowDialog(folder, Cancel, "-ui", "create", "-systempool", "P", "-systemname", "N");
            Assert.Contains("NEW", wizard);
            Assert.Contains("System pool: P\nSystem name: N", wizard);

            string main = ShowDialog(folder, Cancel, "-ui", "modify", "-systempool", "P");
            Assert.StartsWith("System administration", main);
        }

        [Fact]
        public void OkStoresTheMediaPool()
        {
            var folder = new TestFolder();

            ShowDialog(folder, form =>
            {
                form.Controls.OfType<TextBox>().Single().Text = "NewPool";
                ((Button)form.AcceptButton).PerformClick();
            });

            // The options file is read by its full path in the folder where Main ran.
            Options.SetFileName(folder["SystemBuilderOptions.xml"]);
            Assert.Equal("NewPool", Options.GetValue("SystemBuilder", "MediaPool"));
        }

        [Fact]
        public void HostWithoutAddressUsesLocalOptions()
        {
            var folder = new TestFolder();
            Options.SetFileName(folder["SystemBuilderOptions.xml"]);
            var host = new UiSystemAdministrationHost("");
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("sv-SE");
            try
            {
                // With sv-SE as the UI culture, argument 0 yields the two-letter name and 46
                // yields the full culture name.
                Assert.Equal("sv", host.GetAppLanguage(0));
                Assert.Equal("sv-SE", host.GetAppLanguage(46));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }

            Assert.Equal("", host.GetOption("SystemBuilder", "Never"));
            host.SetOption("SystemBuilder", "Stored", "v");
            Options.SetFileName(folder["SystemBuilderOptions.xml"]);
            Assert.Equal("v", host.GetOption("SystemBuilder", "Stored"));

            // With no address, login information is unavailable and the call throws.
            Assert.Throws<ApplicationException>(() => host.GetLoginInfo(1, out _, out _, out _, out _, out _));
        }
    }
}
