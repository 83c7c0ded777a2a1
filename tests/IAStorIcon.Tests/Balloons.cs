using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The balloons are the process's open forms, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IAStorIcon.Tests
{
    /// <summary>
    /// What the tests read off Mono's tray icon: the balloon on screen is the newest open
    /// NotifyIcon+BalloonWindow, whose Text is the description, and its close and click are
    /// raised through the icon's non-public handlers, as a user's click or the timeout would.
    /// </summary>
    static class Balloons
    {
        public static string Shown()
        {
            string text = null;
            foreach (Form form in Application.OpenForms)
            {
                if (form.GetType().Name == "BalloonWindow")
                {
                    text = form.Text;
                }
            }

            return text;
        }

        public static void Raise(NotifyIcon icon, string handler)
        {
            typeof(NotifyIcon).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(icon, new object[] { System.EventArgs.Empty });
        }

        public static BalloonInfo Info(string description)
        {
            BalloonInfo info = new BalloonInfo();
            info.Title = "Storage";
            info.Description = description;
            return info;
        }
    }
}
