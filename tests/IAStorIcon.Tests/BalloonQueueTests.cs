/*
 * Drives a BalloonQueue over a NotifyIcon and reads the balloon on screen through Balloons.Shown.
 * A Post made while a balloon is up waits in the queue. The oldest waiting balloon shows when the
 * icon's closed or clicked handler is raised, or when a Post arrives after DisplayTime has passed.
 * Each test gets a new icon and queue, and Dispose releases the icon.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace IAStorIcon.Tests
{
    public class BalloonQueueTests : IDisposable
    {
        private readonly NotifyIcon icon = new NotifyIcon();
        private readonly BalloonQueue queue;

        public BalloonQueueTests()
        {
            queue = new BalloonQueue(icon);
        }

        public void Dispose()
        {
            icon.Dispose();
        }

        [Fact]
        public void QueuedBalloonsAdvanceInOrderOnClosedAndOnClicked()
        {
            queue.Post(Balloons.Info("A"));
            queue.Post(Balloons.Info("B"));
            queue.Post(Balloons.Info("C"));
            Assert.Equal("A", Balloons.Shown());

            Balloons.Raise(icon, "OnBalloonTipClosed");
            Assert.Equal("B", Balloons.Shown());
            Balloons.Raise(icon, "OnBalloonTipClicked");
            Assert.Equal("C", Balloons.Shown());

            // With nothing left queued, the close leaves nothing up, so the next Post shows at once.
            Balloons.Raise(icon, "OnBalloonTipClosed");
            queue.Post(Balloons.Info("D"));
            Assert.Equal("D", Balloons.Shown());
        }

        [Fact]
        public void APostAfterTheDisplayTimeShowsTheOldestQueued()
        {
            queue.DisplayTime = 100;
            queue.Post(Balloons.Info("A"));
            queue.Post(Balloons.Info("B"));
            Assert.Equal("A", Balloons.Shown());

            // Sleeping 250 ms, well past the 100 set above, means the next Post finds A's time
            // spent, so B shows and C waits.
            Thread.Sleep(250);
            queue.Post(Balloons.Info("C"));
            Assert.Equal("B", Balloons.Shown());

            Balloons.Raise(icon, "OnBalloonTipClosed");
            Assert.Equal("C", Balloons.Shown());
        }
    }
}
