using IAStorUtil;

namespace IAStorUIHelper
{
    /// <summary>
    /// View model of an optical (ATAPI) device, which UIHelper keeps in a list of its own.
    /// </summary>
    public class UIAtapiDeviceTable : UIDiskTable
    {
        public UIAtapiDeviceTable(DiskTable disk)
            : base(disk)
        {
        }
    }
}
