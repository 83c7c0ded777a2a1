/*
 * Checks that a BalloonInfo's Icon tracks whatever Severity was assigned last, so reassigning
 * Severity changes it, and that a value outside the enum's named cases yields ToolTipIcon.None.
 */
using System.Windows.Forms;
using IAStorUtil;
using Xunit;

namespace IAStorIcon.Tests
{
    public class BalloonInfoTests
    {
        [Fact]
        public void TheIconFollowsALaterSeverityAndIsNoneWithoutACase()
        {
            BalloonInfo info = new BalloonInfo();
            info.Severity = EventSeverity.Error;
            Assert.Equal(ToolTipIcon.Error, info.Icon);

            info.Severity = EventSeverity.Warning;
            Assert.Equal(ToolTipIcon.Warning, info.Icon);

            info.Severity = (EventSeverity)99;
            Assert.Equal(ToolTipIcon.None, info.Icon);
        }
    }
}
