// The storage service's event feed is not on this machine: standing in for it, each line on
// standard input is one event, a severity name, a title and a description separated by tabs.
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace IAStorIcon
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            using (NotifyIcon icon = new NotifyIcon())
            using (ContextMenuStrip menu = new ContextMenuStrip())
            {
                icon.Icon = SystemIcons.Information;
                icon.Text = "Storage events";
                icon.ContextMenuStrip = menu;
                Action<BalloonInfo> post = Join(icon, menu);
                icon.Visible = true;

                SynchronizationContext ui = new WindowsFormsSynchronizationContext();
                Thread feed = new Thread(() => ReadEvents(Console.In, Console.Error, info => ui.Post(state => post(info), null)));
                feed.IsBackground = true;
                feed.Start();

                Application.Run();
            }
        }

        /// <summary>
        /// Hangs one BalloonQueue on the icon and fills its menu: "Show notifications", which
        /// flushes the queue when unchecked, and "Exit". Returns what posts an event, on the UI
        /// thread, while notifications are shown.
        /// </summary>
        internal static Action<BalloonInfo> Join(NotifyIcon icon, ContextMenuStrip menu)
        {
            BalloonQueue queue = new BalloonQueue(icon);
            ToolStripMenuItem show = new ToolStripMenuItem("Show notifications");
            show.CheckOnClick = true;
            show.Checked = true;
            show.CheckedChanged += (sender, e) =>
            {
                if (!show.Checked)
                {
                    queue.Flush();
                }
            };

            menu.Renderer = new MyRenderer();
            menu.Items.Add(show);
            menu.Items.Add("Exit", null, (sender, e) => Application.Exit());

            return info =>
            {
                if (show.Checked)
                {
                    queue.Post(info);
                }
            };
        }

        /// <summary>
        /// Turns each line of the input into an event until the input ends; a line that does not
        /// parse is reported on errors and skipped.
        /// </summary>
        internal static void ReadEvents(TextReader input, TextWriter errors, Action<BalloonInfo> post)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                string[] fields = line.Split('\t');
                if (fields.Length == 3 && Enum.IsDefined(typeof(IAStorUtil.EventSeverity), fields[0]))
                {
                    BalloonInfo info = new BalloonInfo();
                    info.Severity = (IAStorUtil.EventSeverity)Enum.Parse(typeof(IAStorUtil.EventSeverity), fields[0]);
                    info.Title = fields[1];
                    info.Description = fields[2];
                    post(info);
                }
                else
                {
                    errors.WriteLine("Skipped an event that does not parse: " + line);
                }
            }
        }
    }
}
