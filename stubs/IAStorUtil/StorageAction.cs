// Stand-in for the actions of IAStorUtil, the suite's shared library, which can't be had here:
// what the console asks the storage service to do.
using System.Collections.ObjectModel;

namespace IAStorUtil.StorageAction
{
    public class BaseAction
    {
        /// <summary>
        /// What the storage service reported for the action.
        /// </summary>
        public SdiError Error { get; set; }
    }

    public class SystemRefreshPartitionInfo : BaseAction
    {
    }

    public class VolumeCreate : BaseAction
    {
        public VolumeCreate()
        {
            NonSourceDisks = new Collection<uint>();
        }

        public string VolumeName { get; set; }

        public RaidType RaidLevel { get; set; }

        public uint StripSize { get; set; }

        /// <summary>
        /// The size in MB.
        /// </summary>
        public uint Size { get; set; }

        public bool IsNVCacheVolCreate { get; set; }

        /// <summary>
        /// The ids of the disks that the volume is made on, whose data is not kept.
        /// </summary>
        public Collection<uint> NonSourceDisks { get; private set; }
    }

    public class VolumeDelete : BaseAction
    {
        public VolumeDelete(uint volumeId)
        {
            VolumeId = volumeId;
        }

        public uint VolumeId { get; private set; }
    }

    public class NVCacheAccelerateDisk : BaseAction
    {
        public uint DiskId { get; set; }

        public NVCacheMode NewMode { get; set; }
    }

    public class NVCacheSetMode : BaseAction
    {
        public uint VolumeId { get; set; }

        public NVCacheMode NewMode { get; set; }
    }

    public class NVCacheDisassociate : BaseAction
    {
        public NVCacheDisassociate(uint cacheVolumeId)
        {
            CacheVolumeId = cacheVolumeId;
        }

        public uint CacheVolumeId { get; private set; }
    }

    /// <summary>
    /// A request to make the cache on an SSD.
    /// </summary>
    public class NVCacheAction : BaseAction
    {
        /// <summary>
        /// The SSD's id; below 0 lets the console choose.
        /// </summary>
        public int CacheDisk { get; set; }

        /// <summary>
        /// The cache size in MB; 0 lets the console choose.
        /// </summary>
        public uint CacheSize { get; set; }

        public uint CacheStripSize { get; set; }

        public RaidType CacheVolumeRaidLevel { get; set; }

        public string CacheVolumeName { get; set; }
    }
}
