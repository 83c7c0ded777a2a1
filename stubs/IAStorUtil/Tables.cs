// Stand-in for the storage model's tables of IAStorUtil, the suite's shared library, which can't
// be had here: plain data that XmlSerializer reads, each table raising PropertyChanged for the
// values that the console's view models listen to.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IAStorUtil
{
    public class BaseTable : INotifyPropertyChanged
    {
        public uint Id { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores a value and raises PropertyChanged with the property's name when it changes.
        /// </summary>
        protected void SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }

    public class ControllerTable : BaseTable
    {
        public bool RaidSupport { get; set; }

        public uint MaxVolumes { get; set; }
    }

    public class RaidLevelTable : BaseTable
    {
        public RaidType RaidLevel { get; set; }

        public uint DefaultStripSize { get; set; }
    }

    public class ArrayTable : BaseTable
    {
        private ulong mFreeSize;

        public uint ControllerId { get; set; }

        /// <summary>
        /// Space in MB on the array's disks that no volume uses.
        /// </summary>
        public ulong FreeSize { get { return mFreeSize; } set { SetValue(ref mFreeSize, value); } }
    }

    public class DiskTable : BaseTable
    {
        private uint mArrayId;
        private bool mSystemDisk;
        private bool mHasPartition;
        private DiskUsage mUsage;
        private DiskState mState;

        /// <summary>
        /// The array the disk belongs to; 0 when it is in none.
        /// </summary>
        public uint ArrayId { get { return mArrayId; } set { SetValue(ref mArrayId, value); } }

        public uint PortId { get; set; }

        public bool AtapiDevice { get; set; }

        public bool IsAccelerated { get; set; }

        public bool SystemDisk { get { return mSystemDisk; } set { SetValue(ref mSystemDisk, value); } }

        public bool IsSsd { get; set; }

        public bool HasPartition { get { return mHasPartition; } set { SetValue(ref mHasPartition, value); } }

        public DiskUsage Usage { get { return mUsage; } set { SetValue(ref mUsage, value); } }

        public DiskState State { get { return mState; } set { SetValue(ref mState, value); } }

        public uint TotalMB { get; set; }

        public uint UsedPartitionSpaceInMB { get; set; }

        /// <summary>
        /// The disk's model name.
        /// </summary>
        public string Model { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// The disk is reached through a port multiplier.
        /// </summary>
        public bool OnPortMultiplier { get; set; }
    }

    public class PortTable : BaseTable
    {
        private bool mPopulated;

        public bool Populated { get { return mPopulated; } set { SetValue(ref mPopulated, value); } }

        public bool IsInternal { get; set; }

        public string Name { get; set; }
    }

    public class VolumeTable : BaseTable
    {
        private uint mArrayId;
        private uint mRaidLevelId;
        private VolumeState mState;

        public uint ArrayId { get { return mArrayId; } set { SetValue(ref mArrayId, value); } }

        public uint RaidLevelId { get { return mRaidLevelId; } set { SetValue(ref mRaidLevelId, value); } }

        public VolumeState State { get { return mState; } set { SetValue(ref mState, value); } }

        public string VolumeName { get; set; }

        public bool SystemVolume { get; set; }

        public bool IsAccelerated { get; set; }

        /// <summary>
        /// The volume is the cache of the acceleration.
        /// </summary>
        public bool IsNVCache { get; set; }

        /// <summary>
        /// The data volume made beside the cache on the same SSD.
        /// </summary>
        public bool IsExtraSpaceVol { get; set; }
    }

    /// <summary>
    /// The cache acceleration: the cache volume and the volume or disk it accelerates, each
    /// given by its id, 0 for none.
    /// </summary>
    public class NVCacheTable : BaseTable
    {
        private uint mVolUsedAsCache;
        private uint mAcceleratedVolHandle;
        private uint mAcceleratedDiskHandle;
        private NVCacheMode mNvcacheMode;
        private NVCacheHealth mCacheHealth;

        public uint VolUsedAsCache { get { return mVolUsedAsCache; } set { SetValue(ref mVolUsedAsCache, value); } }

        public uint AcceleratedVolHandle { get { return mAcceleratedVolHandle; } set { SetValue(ref mAcceleratedVolHandle, value); } }

        public uint AcceleratedDiskHandle { get { return mAcceleratedDiskHandle; } set { SetValue(ref mAcceleratedDiskHandle, value); } }

        public NVCacheMode NvcacheMode { get { return mNvcacheMode; } set { SetValue(ref mNvcacheMode, value); } }

        public NVCacheHealth CacheHealth { get { return mCacheHealth; } set { SetValue(ref mCacheHealth, value); } }
    }
}
