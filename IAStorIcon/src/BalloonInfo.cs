/*
 * Carries the title, description and severity of one tray balloon, with the balloon icon derived
 * from the severity.
 */
using System;

namespace IAStorIcon
{
    public sealed class BalloonInfo
    {
        public String Title {set; get;}

        private System.Windows.Forms.ToolTipIcon mIcon;
        public System.Windows.Forms.ToolTipIcon Icon
        {
            get
            {
                // The icon is recomputed from Severity on every read, so a severity changed after
                // construction still picks the matching icon; mIcon only holds the last result.
                switch(Severity)
                {
                    case IAStorUtil.EventSeverity.Error:
                        mIcon = System.Windows.Forms.ToolTipIcon.Error;
                        break;

                    case IAStorUtil.EventSeverity.Informational:
                        mIcon = System.Windows.Forms.ToolTipIcon.Info;
                        break;

                    case IAStorUtil.EventSeverity.Warning:
                        mIcon = System.Windows.Forms.ToolTipIcon.Warning;
                        break;

                    // Any severity other than these three shows no icon.
                    default:
                        mIcon = System.Windows.Forms.ToolTipIcon.None;
                        break;
                }

                return mIcon;
            }
        }

        public String Description {set; get;}

        public IAStorUtil.EventSeverity Severity {get; set;}
    }
}
