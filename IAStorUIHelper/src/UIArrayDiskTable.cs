using IAStorUtil;

namespace IAStorUIHelper
{
    /// <summary>
    /// View model of a disk in an array.
    /// </summary>
    public class UIArrayDiskTable : UIDiskTable
    {
        public UIArrayDiskTable(DiskTable disk)
            : base(disk)
        {
        }

        /// <summary>
        /// The disk holds the cache: its array has the cache volume.
        /// </summary>
        public bool IsCacheDevice
        {
            get
            {
                foreach (VolumeTable volume in Helper.SysData.Volumes)
                {
                    if (volume.ArrayId == Disk.ArrayId && volume.IsNVCache)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
