// Stand-in for the enumerations of IAStorUtil, the suite's shared library, which can't be had
// here: the members that the two parts name, and the healthy value that a state starts at.
namespace IAStorUtil
{
    /// <summary>
    /// How serious a storage event is; the tray program picks the balloon icon from it.
    /// </summary>
    public enum EventSeverity
    {
        Error,
        Informational,
        Warning
    }

    public enum StorageStatus
    {
        Normal,
        Warning,
        Error
    }

    public enum VolumeState
    {
        Normal,
        Initialize,
        Offline,
        VolumeMissing
    }

    public enum DiskState
    {
        Healthy,
        Failed,
        NotInUse
    }

    public enum DiskUsage
    {
        Available
    }

    public enum RaidType
    {
        Unknown,
        Raid0,
        Raid1,
        Raid5,
        Recovery
    }

    public enum NVCacheMode
    {
        Disabled,
        Enabled,
        EnableInProgress,
        DisableInProgress
    }

    public enum NVCacheHealth
    {
        Normal,
        CacheVolMissing
    }

    /// <summary>
    /// The error that the storage service reports for an action.
    /// </summary>
    public enum SdiError
    {
        NoError,
        SptNotEnoughRoomForCacheOnRST
    }
}
