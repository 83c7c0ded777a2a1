using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IAStorIcon
{
    /// <summary>
    /// This is a wrapper around NotifyIcon.ShowBalloonTip that allows
    /// the application to post multiple balloon tips at the same time
    /// and have them queue up to be displayed one after another.
    /// 
    /// This will ensure that all messages get tended to, and not just the
    /// first one that is sent while another hasn't finished.
    /// </summary>
    public class BalloonQueue
    {
        /// <summary>
        /// The same tray icon whose closed and clicked events drive the queue; one BalloonQueue per
        /// icon.
        /// </summary>
        private NotifyIcon mIcon;

        private Queue<BalloonInfo> mQueue = new Queue<BalloonInfo>();

        /// <summary>
        /// The current balloon being displayed.  This will be NULL if there is no current balloon being displayed
        /// </summary>
        private BalloonInfo mCurrentDisplayInfo;

        /* The minimum amount of time before we feel ok about posting another balloon tip. 
         * If that time is not expired, then we cannot guarantee that if we post one, that
         * a new one will be the top balloon in the toaster */
        private DateTime mLastMessage = DateTime.Now;

        /// <summary>
        /// Constructor for the BalloonQueue object.  This will set the various event handlers for the system tray
        /// icon we'll be posting messages to.
        /// </summary>
        /// <param name="icon">The system tray icon to post messages for</param>
        public BalloonQueue(NotifyIcon icon)
        {
            mIcon = icon;
            mIcon.BalloonTipClosed += MIcon_BalloonTipClosed;
            // A click dismisses the balloon, so it is treated like a close and advances the queue.
            mIcon.BalloonTipClicked += MIcon_BalloonTipClosed;
            DisplayTime = 9000;
        }

        private BalloonQueue(){}

        /// <summary>
        /// Gets or sets the amount of time in milliseconds that a balloon pop up will be display for
        /// </summary>
        public int DisplayTime { get; set;}

        /// <summary>
        /// Shows the next queued balloon, or clears the current one so the next Post displays at
        /// once.
        /// </summary>
        void MIcon_BalloonTipClosed(object sender, EventArgs e)
        {
            lock(mQueue)
            {
                if ( mQueue.Count > 0 )
                {
                    displayBalloon(mQueue.Dequeue());
                }
                else
                {
                    mCurrentDisplayInfo = null;
                }
            }
        }

        /// <summary>
        /// This will display a balloon in the system tray of the desktop
        /// </summary>
        /// <param name="info">
        /// The information to be displayed.  This includes, title, description, message severity.
        /// </param>
        /// <remarks>
        /// If another balloon is currently being displayed, then this new balloon will be added to the
        /// queue.
        /// </remarks>
        public void Post(BalloonInfo info)
        {
            lock(mQueue)
            {
                /*-- If there are no messages being displayed, then we'll just show this 
                 *   one immediately
                 * 
                 --*/
                if (mCurrentDisplayInfo == null)
                {
                    displayBalloon(info);
                }
                else
                {
                    mQueue.Enqueue(info);

                    // Once the previous balloon's display time has passed, a queued one is shown
                    // without waiting for a close event. With the 9000 ms default, a Post more
                    // than nine seconds after the last display shows the oldest queued balloon.
                    if ( mLastMessage < DateTime.Now )
                    {
                        // Dequeues the oldest entry, which may not be the one just posted, so
                        // order is kept.
                        displayBalloon(mQueue.Dequeue());
                    }
                }
            }
        }

        private void displayBalloon( BalloonInfo info )
        {
            mCurrentDisplayInfo = info;
            // Mono raises BalloonTipClosed for the balloon that a new one replaces; that close must
            // not advance the queue past the balloon being shown.
            mIcon.BalloonTipClosed -= MIcon_BalloonTipClosed;
            mIcon.ShowBalloonTip(DisplayTime, info.Title, info.Description, info.Icon);
            mIcon.BalloonTipClosed += MIcon_BalloonTipClosed;
            // Marks when the balloon is expected to expire, e.g. now plus 9000 ms; Post compares
            // against this.
            mLastMessage = DateTime.Now.AddMilliseconds(DisplayTime);
        }

        /// <summary>
        /// Drops pending balloons only; the one on screen stays and mCurrentDisplayInfo is left as
        /// is.
        /// </summary>
        public void Flush()
        {
            lock( mQueue )
            {
                mQueue.Clear();
            }
        }
    }
}
