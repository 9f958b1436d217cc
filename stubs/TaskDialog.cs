// Stand-in for the TaskDialog of Ookii.Dialogs.WinForms, which no package registry here serves:
// a plain WinForms dialog with the instruction, the content and one button per entry.
using System.Collections.Generic;
using System.Windows.Forms;

namespace Ookii.Dialogs.WinForms
{
    public class TaskDialogButton
    {
        public string Text { get; set; }
    }

    public class TaskDialog
    {
        public string WindowTitle { get; set; }
        public string MainInstruction { get; set; }
        public string Content { get; set; }
        public List<TaskDialogButton> Buttons { get; } = new List<TaskDialogButton>();

        // Gives the button clicked
        public TaskDialogButton ShowDialog()
        {
            TaskDialogButton result = null;
            using (var form = new Form { Text = WindowTitle, AutoSize = true, StartPosition = FormStartPosition.CenterScreen })
            {
                var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoSize = true };
                panel.Controls.Add(new Label { Text = MainInstruction, AutoSize = true });
                panel.Controls.Add(new Label { Text = Content, AutoSize = true });
                foreach (TaskDialogButton b in Buttons)
                {
                    var button = new Button { Text = b.Text, AutoSize = true };
                    button.Click += (s, e) => { result = b; form.Close(); };
                    panel.Controls.Add(button);
                }
                form.Controls.Add(panel);
                form.ShowDialog();
            }
            return result;
        }
    }
}
