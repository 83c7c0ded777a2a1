/*
 * Runs Program.Join and Program.ReadEvents together. Join returns the post delegate that the tests
 * feed balloons through. ReadEvents turns tab-separated lines into balloons and writes rejected
 * lines to a writer. Results are read through Balloons and the errors StringWriter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace IAStorIcon.Tests
{
    /// <summary>
    /// The tray program's jobs, through the icon, menu and queue as Program joins them.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private readonly NotifyIcon icon = new NotifyIcon();
        private readonly ContextMenuStrip menu = new ContextMenuStrip();
        private readonly StringWriter errors = new StringWriter();
        private readonly Action<BalloonInfo> post;

        public ProgramTests()
        {
            icon.ContextMenuStrip = menu;
            post = Program.Join(icon, menu);
        }

        public void Dispose()
        {
            menu.Dispose();
            icon.Dispose();
        }

        [Fact]
        public void EventsBecomeBalloonsShownOneAfterAnother()
        {
            // The middle line has no tab fields, so it lands in errors while first and second
            // still post in order.
            Program.ReadEvents(new StringReader("Warning\tDisk\tfirst\nnot an event\nError\tVolume\tsecond\n"), errors, post);

            Assert.Equal("first", Balloons.Shown());
            Assert.Contains("not an event", errors.ToString());
            Balloons.Raise(icon, "OnBalloonTipClosed");
            Assert.Equal("second", Balloons.Shown());
        }

        [Fact]
        public void TheSeverityNamePicksTheIconAndOthersAreSkipped()
        {
            List<BalloonInfo> posted = new List<BalloonInfo>();

            // Of six lines, only the exact names Error, Informational and Warning post. The
            // lowercase warning, the number 1 and the two-field line each write one error line,
            // which gives the count of 3.
            Program.ReadEvents(new StringReader("Error\ta\tb\nInformational\ta\tb\nWarning\ta\tb\nwarning\ta\tb\n1\ta\tb\nError\tno description\n"), errors, posted.Add);

            Assert.Equal(new[] { ToolTipIcon.Error, ToolTipIcon.Info, ToolTipIcon.Warning }, posted.Select(info => info.Icon).ToArray());
            Assert.Equal(3, errors.ToString().Split('\n').Count(line => line.Length > 0));
        }

        [Fact]
        public void ShowNotificationsOffFlushesThePendingAndPostsNone()
        {
            ToolStripMenuItem show = (ToolStripMenuItem)menu.Items[0];
            post(Balloons.Info("on screen"));
            post(Balloons.Info("pending"));

            // The assertions below expect pending and while off never to show: after the close, on
            // screen is still the newest balloon.
            show.PerformClick();
            post(Balloons.Info("while off"));
            Balloons.Raise(icon, "OnBalloonTipClosed");

            Assert.False(show.Checked);
            Assert.Equal("on screen", Balloons.Shown());
            show.PerformClick();
            post(Balloons.Info("back on"));
            Assert.Equal("back on", Balloons.Shown());
        }
    }
}
