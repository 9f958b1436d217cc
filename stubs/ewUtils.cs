// Stand-in for ewUtils, a COM helper of the program's maker that cannot be had here. Send writes
// each message to standard output, or standard error for an error, as this program has no main
// window; Progress shows a small WinForms window with the message.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ewUtils
{
    public class Send
    {
        public int SendMessage(int hWnd, string text, bool isError)
        {
            (isError ? Console.Error : Console.Out).Write(text);
            return 0;
        }
    }

    public class Progress
    {
        readonly Dictionary<int, Form> windows = new Dictionary<int, Form>();

        public int ShowProgress2(uint owner, string msg)
        {
            var form = new Form { Text = msg, Width = 400, Height = 100, StartPosition = FormStartPosition.CenterScreen };
            form.Controls.Add(new Label { Text = msg, Dock = DockStyle.Fill });
            form.Show();
            int h = (int)form.Handle;
            windows[h] = form;
            return h;
        }

        public void SetInfo(int h, string msg)
        {
            windows[h].Controls[0].Text = msg;
            windows[h].Refresh();
        }

        public void CloseProgress(int h)
        {
            windows[h].Close();
            windows.Remove(h);
        }

        public void BringToFront(int h)
        {
            windows[h].BringToFront();
        }
    }
}
