/*
 * Drives AGPStatus through its console, window and shell paths: messages routed to standard output
 * or error, a progress window, a three-button choice dialog, command execution and GUID
 * formatting. The window tests locate forms through Application.OpenForms and controls by their
 * Text.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace EW.Tests
{
    public class StatusTests
    {
        /// <summary>
        /// Depth-first search of the control tree, returning the first control whose Text equals
        /// text, or null when none does.
        /// </summary>
        static Control Find(Control parent, string text)
        {
            foreach (Control c in parent.Controls)
            {
                Control found = c.Text == text ? c : Find(c, text);
                if (found != null)
                    return found;
            }
            return null;
        }

        [Fact]
        public void MessagesGoToStandardOutputAndError()
        {
            AGPVars.PROJ = new AGPProject();
            var status = new AGPStatus();
            // The console writers are restored in finally, so a throwing call cannot leave later
            // tests writing into these buffers.
            TextWriter stdout = Console.Out, stderr = Console.Error;
            var output = new StringWriter();
            var error = new StringWriter();
            try
            {
                Console.SetOut(output);
                Console.SetError(error);
                status.SendMessage("done\n");
                // Passing true sends the message to standard error; the text is written unchanged,
                // newline included.
                status.SendMessage("failed\n", true);
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetError(stderr);
            }
            Assert.Equal("done\n", output.ToString());
            Assert.Equal("failed\n", error.ToString());
        }

        [Fact]
        public void ProgressWindowShowsTheStatusUntilClosed()
        {
            var status = new AGPStatus();
            // The progress form takes the message as its title and stays open, so the test can
            // find it and see that DispStatus changed a child control.
            status.ShowStatus2(0, "Generating...");
            Form form = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Generating...");
            status.DispStatus("3 item(s) done");
            Assert.NotNull(Find(form, "3 item(s) done"));
            status.CloseStatus();
            Assert.DoesNotContain(form, Application.OpenForms.Cast<Form>());
        }

        [Fact]
        public void ChoiceDialogGivesTheIndexOfTheButtonClicked()
        {
            var status = new AGPStatus();
            var timer = new Timer { Interval = 100 };
            // ShowStatus3 blocks in a modal dialog, so the answer comes from a timer tick run by
            // that dialog's message loop; stopping the timer first means only one click.
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == AGPVars.ProductName);
                if (dialog != null)
                {
                    timer.Stop();
                    ((Button)Find(dialog, "No")).PerformClick();
                }
            };
            timer.Start();
            // Buttons come from the comma-separated list and the result is the zero-based index of
            // the one clicked, so No gives 1.
            Assert.Equal(1, status.ShowStatus3("Overwrite", "The file exists.", "Yes,No,Cancel"));
        }

        [Fact]
        public void CommandOutputAndGuidForm()
        {
            var status = new AGPStatus();
            Assert.Equal("hello world\n", status.ExecuteCommand("echo hello world", Path.GetTempPath()));
            // cat waits on standard input until it ends; the task and ten-second wait turn a hang
            // into a test failure.
            var reading = Task.Run(() => status.ExecuteCommand("cat", Path.GetTempPath()));
            Assert.True(reading.Wait(10000), "a command that reads standard input must get its end");
            Assert.Equal("", reading.Result);
            // The GUID is uppercase hexadecimal in the 8-4-4-4-12 form inside braces.
            Assert.Matches("^\\{[0-9A-F]{8}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{12}\\}$", status.GetGUID());
        }
    }
}
