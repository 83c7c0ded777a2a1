using IAStorUtil;

namespace IAStorUIHelper
{
    /// <summary>
    /// View model of a port.
    /// </summary>
    public class UIPortTable : BaseUITable
    {
        public UIPortTable(PortTable port)
            : base(port)
        {
        }

        public PortTable Port
        {
            get { return this.BaseTable as PortTable; }
        }
    }
}
