/*
 * Presents the platform's non-volatile cache state to a bound UI. It wraps an NVCacheTable, finds
 * the accelerated volume or disk and the cache SSD among Helper's arrays and disks, and derives
 * display strings and enable flags from them. Those flags are getters that recompute on every
 * read. They stay current only because three PropertyChanged handlers re-raise their names when
 * the cache table, the accelerated device or the cache disk reports a change. SetCachingDevices
 * must run whenever the device set may change, and it moves the device subscriptions to the newly
 * found objects. The action methods build storage requests (cache creation, acceleration, mode
 * switch, disassociation, reset) and return the success flag from ApplyAction.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Globalization;
using IAStorUtil;
using IAStorUtil.StorageAction;
using IAStorUtil.TableConverters;
using Strings = IAStorUIHelper.L10N.IAStorUIHelper;

namespace IAStorUIHelper
{
    /// <summary>
    /// Wraps one NVCacheTable passed to the base constructor; the getters below recompute from it
    /// and from Helper each time they are read, rather than caching results.
    /// </summary>
    public class UINvcacheTable : BaseUITable
    {
        /// <summary>
        /// Cache size ceiling in MB (65536). ValidateCacheVolumeData caps a default size to it,
        /// CreateCacheVolume uses it to size the extra volume, and HasCacheOnlySsd treats SSDs
        /// below it specially.
        /// </summary>
        private const uint MaxCacheSizeMB = 64 * 1024; // 64 GB.
        /// <summary>
        /// Accelerated volume or disk found by SetCachingDevices. It is typed as BaseUITable, so
        /// readers test it with "as UIDiskTable" or "as UIVolumeTable".
        /// </summary>
        private BaseUITable mAcceleratedDevice;
        /// <summary>
        /// Array disk flagged IsCacheDevice, found by SetCachingDevices; null when no such disk
        /// exists.
        /// </summary>
        private UIDiskTable mCacheDisk;
        /// <summary>
        /// Backing store for CanClickDisableCache. It starts true and is set back to true each time
        /// CanAccelerateDevice evaluates true.
        /// </summary>
        private bool mCanClickDisableCache;

        /// <summary>
        /// Finds the current devices before subscribing to the table, so the first table
        /// notification already works against a known device pair.
        /// </summary>
        public UINvcacheTable(NVCacheTable cacheTable)
            : base(cacheTable)
        {
            this.mCanClickDisableCache = true;

            this.SetCachingDevices();

            cacheTable.PropertyChanged += new PropertyChangedEventHandler(this.NvcacheTable_PropertyChanged);

            // Raised once here so views bound to the status line read the state that exists at
            // construction.
            OnPropertyChanged("NvcacheStatusDisplay");
            // Helper is watched only for CanSupportNVCaching; see Helper_PropertyChanged.
            Helper.PropertyChanged += new PropertyChangedEventHandler(this.Helper_PropertyChanged);
        }

        /// <summary>
        /// Rescans Helper for the accelerated device and the cache disk, and moves this object's
        /// subscriptions to them. Within each scan a later match replaces an earlier one, so when
        /// several items are flagged the last one found is kept. Removing a handler with a fresh
        /// delegate works because delegates compare equal by target and method, so repeated rescans
        /// leave at most one handler on each current device.
        /// </summary>
        public void SetCachingDevices()
        {
            BaseUITable newAccDevice = null;

            foreach (UIArrayTable uiArr in Helper.Arrays)
            {
                foreach (UIVolumeTable uiVol in uiArr.ArrayVolumes)
                {
                    if (uiVol.Volume.IsAccelerated)
                        newAccDevice = uiVol;
                }

                foreach (UIDiskTable uiDisk in Helper.AvailableDisks)
                {
                    if (uiDisk.Disk.IsAccelerated)
                        newAccDevice = uiDisk;
                }
            }

            // Detach from the previous device before replacing it. Otherwise it would keep raising
            // this object's notifications after it is no longer the accelerated device.
            if (this.AcceleratedDevice != null)
                this.mAcceleratedDevice.PropertyChanged -= new PropertyChangedEventHandler(this.AcceleratedDevice_PropertyChanged);

            this.AcceleratedDevice = newAccDevice;

            if (newAccDevice != null)
                newAccDevice.PropertyChanged += new PropertyChangedEventHandler(this.AcceleratedDevice_PropertyChanged);

            UIDiskTable newCacheDevice = null;

            foreach (UIArrayTable uiArr in Helper.Arrays)
            {
                foreach (UIArrayDiskTable uiDisk in uiArr.ArrayDisks)
                {
                    if (uiDisk.IsCacheDevice)
                        newCacheDevice = uiDisk;
                }
            }

            // Same detach, replace and attach order as above, here for the cache disk.
            if (this.CacheDisk != null)
                this.CacheDisk.PropertyChanged -= new PropertyChangedEventHandler(this.CacheDevice_PropertyChanged);

            this.CacheDisk = newCacheDevice;

            if (newCacheDevice != null)
                newCacheDevice.PropertyChanged += new PropertyChangedEventHandler(this.CacheDevice_PropertyChanged);
        }

        /// <summary>
        /// Null when the base table is not an NVCacheTable. Most checks below guard on that, while
        /// IsCacheOn and IsBusy expect it to be set.
        /// </summary>
        public NVCacheTable Nvcache
        {
            get { return this.BaseTable as NVCacheTable; }
        }

        /// <summary>
        /// The setter only stores the value and raises no notification; the PropertyChanged
        /// handlers announce the dependent properties instead.
        /// </summary>
        public BaseUITable AcceleratedDevice
        {
            get
            {
                return this.mAcceleratedDevice;
            }
            set
            {
                if (this.mAcceleratedDevice != value)
                {
                    this.mAcceleratedDevice = value;
                }
            }
        }

        public UIDiskTable CacheDisk
        {
            get
            {
                return this.mCacheDisk;
            }
            set
            {
                if (this.mCacheDisk != value)
                    this.mCacheDisk = value;
            }
        }

        /// <summary>
        /// Scans Helper.Arrays on every read and returns the first volume flagged IsNVCache, or
        /// null when there is none.
        /// </summary>
        public UIVolumeTable CacheVolume
        {
            get
            {
                foreach (UIArrayTable ua in Helper.Arrays)
                    foreach (UIVolumeTable uv in ua.ArrayVolumes)
                        if (uv.Volume.IsNVCache)
                            return uv;

                return null;
            }
        }

        /// <summary>
        /// Same scan as CacheVolume, but for the first volume flagged IsExtraSpaceVol.
        /// ResetCacheDiskToAvailableAction deletes this volume before the cache volume.
        /// </summary>
        public UIVolumeTable CacheDataVolume
        {
            get
            {
                foreach (UIArrayTable ua in Helper.Arrays)
                    foreach (UIVolumeTable uv in ua.ArrayVolumes)
                        if (uv.Volume.IsExtraSpaceVol)
                            return uv;

                return null;
            }
        }

        /// <summary>
        /// Returns the array that holds the first IsNVCache volume. Whether it exists decides how
        /// many free volume slots HasUnusedVolToAccelDisk and HasUnusedVolToAccelVol require.
        /// </summary>
        public UIArrayTable CacheArray
        {
            get
            {
                foreach (UIArrayTable uiArr in Helper.Arrays)
                {
                    foreach (UIVolumeTable uiVol in uiArr.ArrayVolumes)
                    {
                        if (uiVol.Volume.IsNVCache)
                            return uiArr;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Builds a new list on each read of the volumes and disks that could be accelerated, with
        /// system items first. One shared insertion index keeps the system items in scan order at
        /// the front: scanning non-system A, system S1, non-system B and system S2 gives S1, S2, A,
        /// B. The index carries over into the disk loop, so a system disk lands after the system
        /// volumes but before every non-system volume.
        /// </summary>
        public CompositeCollection AccelerationCandidates
        {
            get
            {
                CompositeCollection cc = new CompositeCollection();

                int index = 0;

                // Volumes are offered only when enough volume slots are free; see
                // HasUnusedVolToAccelVol.
                if (this.HasUnusedVolToAccelVol)
                {
                    foreach (UIArrayTable uiArr in Helper.Arrays)
                    {
                        // Only arrays with exactly one volume that are not behind a port
                        // multiplier contribute. The rule for each volume is
                        // IsAccelerationCandidate.
                        if (uiArr.ArrayVolumes.Count == 1 && !uiArr.OnPortMultiplier)
                        {
                            foreach (UIVolumeTable uiVol in uiArr.ArrayVolumes)
                            {
                                if (uiVol.IsAccelerationCandidate())
                                {
                                    if (uiVol.Volume.SystemVolume)
                                    {
                                        cc.Insert(index, uiVol);
                                        index++;
                                    }
                                    else
                                    {
                                        cc.Add(uiVol);
                                    }
                                }
                            }
                        }
                    }
                }

                // A stand-alone disk qualifies when it is not on a port multiplier, is not an SSD,
                // is marked Available and is Healthy.
                if (this.HasUnusedVolToAccelDisk)
                {
                    foreach (UIDiskTable uiDisk in Helper.AvailableDisks)
                    {
                        if (uiDisk.OnPortMultiplier == false && uiDisk.Disk.IsSsd == false &&
                            uiDisk.Disk.Usage == DiskUsage.Available && uiDisk.Disk.State == DiskState.Healthy)
                        {
                            if (uiDisk.Disk.SystemDisk)
                            {
                                cc.Insert(index, uiDisk);
                                index++;
                            }
                            else
                            {
                                cc.Add(uiDisk);
                            }
                        }
                    }
                }

                return cc;
            }
        }

        /// <summary>
        /// Builds on each read the list of SSDs that can become the cache. Each must be non-ATAPI,
        /// not on a port multiplier, not the system disk, Available, at least 19046 MB and on an
        /// internal port. Order follows Helper.AvailableDisks, and ValidateCacheVolumeData takes
        /// the first entry when no disk was requested.
        /// </summary>
        public Collection<BaseUITable> AvailableCachingDevices
        {
            get
            {
                Collection<BaseUITable> devices = new Collection<BaseUITable>();

                foreach (UIDiskTable uiDisk in Helper.AvailableDisks)
                {
                    if (uiDisk.Disk.AtapiDevice == false && uiDisk.OnPortMultiplier == false && uiDisk.Disk.SystemDisk == false)
                    {
                        // The port lookup runs for every disk that passes the first filter, before
                        // the SSD, usage and size tests.
                        PortTable thisPort = Helper.SysData.GetPortById(uiDisk.Disk.PortId);

                        if (uiDisk.Disk.IsSsd == true && uiDisk.Disk.Usage == DiskUsage.Available && uiDisk.Disk.TotalMB >= 19046 && thisPort.IsInternal == true)
                        {
                            devices.Add(uiDisk);
                        }
                    }
                }

                return devices;
            }
        }

        /// <summary>
        /// Returns the first status that matches, in this priority: missing accelerated device,
        /// failed accelerated volume or disk, missing cache, cache SSD Failed, cache SSD NotInUse,
        /// able to accelerate, accelerated, and finally cache enable possible or cache on. Returns
        /// null when none applies. Reaching the CanAccelerateDevice test can set
        /// CanClickDisableCache as a side effect.
        /// </summary>
        public string NvcacheStatusDisplay
        {
            get
            {
                string statusString = null;

                if (this.AcceleratedDeviceMissing == true)
                {
                    statusString = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_31);
                }
                else if (this.AcceleratedVolumeFailed == true || this.AcceleratedDiskFailed == true)
                {
                    statusString = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_32);
                }
                else if (this.CacheMissing == true)
                {
                    statusString = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_85);
                }
                else if (this.CacheSSDFailing == true)
                {
                    statusString = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_34);
                }
                else if (this.CacheSSDFailed == true)
                {
                    statusString = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_35);
                }
                else if (this.CanAccelerateDevice == true)
                {
                    statusString = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_3);
                }
                else if (this.IsAccelerated == true)
                {
                    statusString = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_2);
                }
                else if (this.CanEnableCache == true || this.IsCacheOn == true)
                {
                    statusString = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_1);
                }

                return statusString;
            }
        }

        /// <summary>
        /// Returns "TroubleshootCacheMemory" only when enabling the cache is not possible and
        /// AcceleratedStatusFailedCheck reports a failure; every other case gives "Accelerate".
        /// </summary>
        public String AccelerateHelpLink
        {
            get
            {
                String helpLink = null;
                if(this.CanEnableCache == true)
                {
                    helpLink = "Accelerate";
                }
                else if (this.AcceleratedStatusFailedCheck() == true)
                {
                    helpLink = "TroubleshootCacheMemory";
                }
                else
                {
                    helpLink = "Accelerate";
                }

                return helpLink;
            }
        }

        /// <summary>
        /// Same cascade as NvcacheStatusDisplay with different strings, except that a failed
        /// accelerated volume or disk is checked before a missing accelerated device. The
        /// missing-cache branch and the last branch reuse NvcacheStatusDisplay's strings.
        /// </summary>
        public string NvcacheAccelerateDisplay
        {
            get
            {
                string statusString = null;

                if (this.AcceleratedVolumeFailed == true || this.AcceleratedDiskFailed == true)
                {
                    statusString = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_83);
                }
                else if (this.AcceleratedDeviceMissing == true)
                {
                    statusString = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_9);
                }
                else if (this.CacheMissing == true)
                {
                    statusString = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_85);
                }
                else if (this.CacheSSDFailing == true)
                {
                    statusString = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_82);
                }
                else if (this.CacheSSDFailed == true)
                {
                    statusString = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_86);
                }
                else if (this.CanAccelerateDevice == true)
                {
                    statusString = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_10);
                }
                else if (this.IsAccelerated == true)
                {
                    statusString = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_11);
                }
                else if (this.CanEnableCache == true || this.IsCacheOn == true)
                {
                    statusString = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_1);
                }

                return statusString;
            }
        }

        /// <summary>
        /// Formats the cache port name with either the missing marker or the cache disk's own
        /// status. Both branches read CacheDisk.Port, so this property expects SetCachingDevices to
        /// have found a cache disk.
        /// </summary>
        public string CacheDisplay
        {
            get
            {
                if (this.CacheMissing == true)
                    return String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_4, this.CacheDisk.Port.Name, Strings.UH_10_5_12);
                else
                    return String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_4, this.CacheDisk.Port.Name, this.CacheDisk.StatusDisplay);
            }
        }

        /// <summary>
        /// Starts from the no-device placeholder, then overwrites it with the disk or volume name
        /// and adds the system suffix for the system disk or volume. A missing accelerated device
        /// overrides all of this with the missing marker that CacheDisplay also uses.
        /// </summary>
        public string AcceleratedDeviceDisplay
        {
            get
            {
                string returnStr = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_5, Strings.UH_10_5_81);

                UIDiskTable uiDisk = this.AcceleratedDevice as UIDiskTable;
                if (uiDisk != null)
                {
                    returnStr = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_5, uiDisk.Name);
                    if (uiDisk.Disk.SystemDisk == true)
                    {
                        returnStr = returnStr + " (" + Strings.UH_10_5_23 + ")";
                    }
                }

                UIVolumeTable uiVol = this.AcceleratedDevice as UIVolumeTable;
                if (uiVol != null)
                {
                    returnStr = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_5, uiVol.Volume.VolumeName);
                    if (uiVol.Volume.SystemVolume == true)
                    {
                        returnStr = returnStr + " (" + Strings.UH_10_5_23 + ")";
                    }
                }

                if (this.AcceleratedDeviceMissing == true)
                    returnStr = String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_5, Strings.UH_10_5_12);

                return returnStr;
            }
        }

        /// <summary>
        /// Wraps the StatusDisplay of the accelerated disk or volume, or the placeholder that
        /// AcceleratedDeviceDisplay uses when no device is set.
        /// </summary>
        public string AcceleratedDeviceStatusDisplay
        {
            get
            {
                UIDiskTable uiDisk = this.AcceleratedDevice as UIDiskTable;
                if (uiDisk != null)
                    return String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_84, uiDisk.StatusDisplay);

                UIVolumeTable uiVol = this.AcceleratedDevice as UIVolumeTable;
                if (uiVol != null)
                    return String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_84, uiVol.StatusDisplay);

                return String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_84, Strings.UH_10_5_81);
            }
        }

        /// <summary>
        /// Uses the device's own mode text. When the device is missing there is no device object to
        /// ask, so the mode string comes from the cache table through NvcacheTableConverters.
        /// </summary>
        public string AccelerationModeDisplay
        {
            get
            {
                UIDiskTable uiDisk = this.AcceleratedDevice as UIDiskTable;
                if (uiDisk != null)
                    return uiDisk.AccelerationModeDisplay;

                UIVolumeTable uiVol = this.AcceleratedDevice as UIVolumeTable;
                if (uiVol != null)
                    return uiVol.AccelerationModeDisplay;

                if (this.AcceleratedDeviceMissing == true && this.Nvcache != null)
                    return NvcacheTableConverters.GetCacheModeString(this.Nvcache, CultureInfo.CurrentCulture);

                return String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_6, Strings.UH_10_5_81);
            }
        }

        /// <summary>
        /// Returns an empty string, not null, when no cache disk is known.
        /// </summary>
        public string CacheSerialNumberDisplay
        {
            get
            {
                if (CacheDisk != null)
                    return String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_7, CacheDisk.SerialNumberDisplay);
                else
                    return "";
            }
        }

        /// <summary>
        /// Returns the same literal for every instance, whatever the cache state.
        /// </summary>
        public override string AutomationName
        {
            get
            {
                return "{AutomationID}";
            }
        }

        /// <summary>
        /// Administrators only. True when the accelerated device is missing while the cache mode is
        /// anything other than Disabled.
        /// </summary>
        public bool CanDisassociate
        {
            get
            {
                if (this.Helper != null && this.Helper.AdminUser == true)
                {
                    if (this.AcceleratedDeviceMissing && this.Nvcache.NvcacheMode != NVCacheMode.Disabled)
                    {
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Constant true, but it still takes part in the CanChangeMode test.
        /// </summary>
        public bool CanEnableSafeMode
        {
            get
            {
                return true;
            }
        }

        public bool CanEnablePerformanceMode
        {
            get
            {
                return this.Helper.SysData.PerformanceModeSupport;
            }
        }

        /// <summary>
        /// Administrators only. Requires RAID and cache support, an accelerated device that has not
        /// failed, no enable or disable in progress, and the platform's PerformanceModeSupport
        /// flag. A missing or failing cache SSD does not block it.
        /// </summary>
        public bool CanChangeMode
        {
            get
            {
                if (this.Helper != null && this.Helper.AdminUser == true)
                {
                    if (this.Helper.IsRaidSupported && this.Helper.SysData.IsNvcacheSupported && this.Nvcache != null &&
                        this.IsAccelerated == true && this.AcceleratedVolumeFailed == false &&
                        this.AcceleratedDiskFailed == false && this.IsBusy == false && this.CanEnablePerformanceMode &&
                        this.CanEnableSafeMode)
                    {
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Like CanChangeMode without the performance-mode test. It is also true when the cache
        /// disk's state is Failed even though nothing is accelerated.
        /// </summary>
        public bool CanDisableCache
        {
            get
            {
                if (this.Helper != null && this.Helper.AdminUser == true)
                {
                    if (this.Helper.IsRaidSupported && this.Helper.SysData.IsNvcacheSupported && this.Nvcache != null &&
                        (this.IsAccelerated == true || this.CacheSSDFailing == true) && this.AcceleratedVolumeFailed == false &&
                        this.AcceleratedDiskFailed == false && this.IsBusy == false)
                    {
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Plain settable flag. The setter raises its change even when the value is unchanged, and
        /// CanAccelerateDevice writes it from inside a getter.
        /// </summary>
        public bool CanClickDisableCache
        {
            get { return this.mCanClickDisableCache; }
            set
            {
                this.mCanClickDisableCache = value;
                OnPropertyChanged("CanClickDisableCache");
            }
        }


        /// <summary>
        /// Administrators only. True when no volume serves as cache (VolUsedAsCache is 0), at least
        /// one SSD qualifies as a cache and at least one device could be accelerated. Each read
        /// rebuilds both collections twice by rescanning Helper.
        /// </summary>
        public bool CanEnableCache
        {
            get
            {
                if (this.Helper != null && this.Helper.AdminUser == true)
                {
                    if (this.Helper.IsRaidSupported && this.Helper.SysData.IsNvcacheSupported && this.Nvcache != null &&
                        this.Nvcache.VolUsedAsCache == 0 && this.AvailableCachingDevices != null &&
                        this.AvailableCachingDevices.Count > 0 && this.AccelerationCandidates != null &&
                        this.AccelerationCandidates.Count > 0)
                    {
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// True when acceleration could start, or when a cache exists that accelerates nothing and
        /// cannot be disassociated.
        /// </summary>
        public bool CanResetSsdToAvailable
        {
            get
            {
                if (this.CanAccelerateDevice == true ||
                    (IsCacheOn == true && IsAccelerated == false && CanDisassociate == false))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Administrators only. True when a cache volume exists, neither accelerated handle is set,
        /// the mode is Disabled or Enabled, and some candidate exists. Any other mode falls through
        /// to false. With both handles 0 and such a mode, AcceleratedDeviceMissing is true instead,
        /// so the two are never true together.
        /// </summary>
        public bool CanAccelerateDevice
        {
            get
            {
                if (this.Helper != null && this.Helper.AdminUser == true)
                {
                    if (this.Helper.IsRaidSupported && this.Helper.SysData.IsNvcacheSupported && this.Nvcache != null && this.Nvcache.VolUsedAsCache != 0 &&
                        this.Nvcache.AcceleratedVolHandle == 0 && this.Nvcache.AcceleratedDiskHandle == 0)
                    {
                        if (this.Nvcache.NvcacheMode == NVCacheMode.Disabled || this.Nvcache.NvcacheMode == NVCacheMode.Enabled)
                        {
                            if (this.AccelerationDevicesAvailable == true)
                            {
                                // This getter has a side effect: each true result sets
                                // CanClickDisableCache back to true and raises its notification.
                                this.CanClickDisableCache = true;
                                return true;
                            }
                        }
                    }
                    else
                        return false;
                }
                else
                    return false;

                return false;
            }
        }

        /// <summary>
        /// Compares the volume count with MaxVolumes of the first controller only. If a cache array
        /// already exists, any free slot is enough. Otherwise 3 or more free slots are enough,
        /// exactly 2 are enough only with HasCacheOnlySsd, and fewer never are. Example: MaxVolumes
        /// 4 with 2 volumes gives remaining 2, so the answer follows HasCacheOnlySsd.
        /// </summary>
        public bool HasUnusedVolToAccelDisk
        {
            get
            {
                int numVols = Helper.SysData.Volumes.Count;
                int maxVols = (int)Helper.SysData.Controllers[0].MaxVolumes;

                int remaining = 0;

                // Returns early so remaining is never zero or negative below; 5 volumes against a
                // limit of 4 also gives false.
                if (numVols >= maxVols)
                    return false;

                remaining = maxVols - numVols;

                if (CacheArray != null)
                {
                    if (remaining > 0)
                        return true;
                    else
                        return false;
                }
                else
                {
                    if (remaining < 2)
                        return false;
                    else if (remaining == 2)
                    {
                        if (this.HasCacheOnlySsd)
                            return true;
                        else
                            return false;
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// An existing cache array needs no new slot and returns true at once, even at the volume
        /// limit. Otherwise 2 or more free slots are enough, and exactly 1 only with
        /// HasCacheOnlySsd. For MaxVolumes 4 with 3 volumes, the result is HasCacheOnlySsd.
        /// </summary>
        public bool HasUnusedVolToAccelVol
        {
            get
            {
                if (this.CacheArray != null)
                    return true;

                int numVols = Helper.SysData.Volumes.Count;
                int maxVols = (int)Helper.SysData.Controllers[0].MaxVolumes;

                int remaining = 0;

                if (numVols >= maxVols)
                    return false;

                remaining = maxVols - numVols;

                if (remaining == 1)
                {
                    if (this.HasCacheOnlySsd)
                        return true;
                    else
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// True when some caching SSD is smaller than MaxCacheSizeMB. When no size is requested,
        /// ValidateCacheVolumeData sets the size to 0 for such an SSD. For an unpartitioned one,
        /// CreateCacheVolume then skips the extra data volume, so one volume slot fewer is used.
        /// </summary>
        public bool HasCacheOnlySsd
        {
            get
            {
                if (this.AvailableCachingDevices != null && this.AvailableCachingDevices.Count > 0)
                    foreach (UIDiskTable ssd in this.AvailableCachingDevices)
                        if (ssd.Disk.TotalMB < MaxCacheSizeMB)
                            return true;

                return false;
            }
        }

        /// <summary>
        /// True when a cache volume exists and either accelerated handle is nonzero; the cache mode
        /// is not consulted.
        /// </summary>
        public bool IsAccelerated
        {
            get
            {
                if (this.Helper.IsRaidSupported && this.Helper.SysData.IsNvcacheSupported && this.Nvcache != null &&
                    this.Nvcache.VolUsedAsCache != 0 &&
                    (this.Nvcache.AcceleratedVolHandle != 0 || this.Nvcache.AcceleratedDiskHandle != 0))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Reports the cache disk in DiskState.Failed while the cache volume is not marked missing.
        /// CacheSSDFailed below is the counterpart for NotInUse.
        /// </summary>
        public bool CacheSSDFailing
        {
            get
            {
                if (this.Helper.IsRaidSupported && this.Helper.SysData.IsNvcacheSupported && this.CacheMissing == false && this.CacheDisk != null &&
                    this.CacheDisk.Disk.State == DiskState.Failed)
                {
                        return true;
                }

                return false;
            }
        }

        public bool CacheSSDFailed
        {
            get
            {
                if (this.Helper.IsRaidSupported && this.Helper.SysData.IsNvcacheSupported && this.CacheMissing == false && this.CacheDisk != null &&
                    this.CacheDisk.Disk.State == DiskState.NotInUse)
                {
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// True for an accelerated volume in the Offline or VolumeMissing state. Skipped while the
        /// device is reported missing, so the two conditions are never true together.
        /// </summary>
        public bool AcceleratedVolumeFailed
        {
            get
            {
                if (this.Helper.IsRaidSupported && this.Helper.SysData.IsNvcacheSupported && this.AcceleratedDeviceMissing == false)
                {
                    UIVolumeTable uiVol = this.AcceleratedDevice as UIVolumeTable;

                    if (uiVol != null)
                    {
                        if (uiVol.Volume.State == VolumeState.Offline ||
                            uiVol.Volume.State == VolumeState.VolumeMissing)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Disk counterpart of AcceleratedVolumeFailed; only NotInUse counts.
        /// </summary>
        public bool AcceleratedDiskFailed
        {
            get
            {
                if (this.Helper.IsRaidSupported && this.Helper.SysData.IsNvcacheSupported && this.AcceleratedDeviceMissing == false)
                {
                    UIDiskTable uiDisk = this.AcceleratedDevice as UIDiskTable;

                    if (uiDisk != null && (uiDisk.Disk.State == DiskState.NotInUse))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool AcceleratedStatusNormal
        {
            get
            {
                if (IsAccelerated && !AcceleratedStatusFailedCheck())
                    return true;

                return false;
            }
        }

        /// <summary>
        /// A failure is reported only when CanEnableCache is false, so a state in which a new cache
        /// can be enabled is not shown as failed.
        /// </summary>
        public bool AcceleratedStatusFailed
        {
            get
            {
                if (AcceleratedStatusFailedCheck() && !CanEnableCache)
                    return true;

                return false;
            }
        }
        
        /// <summary>
        /// With acceleration active, all six fault flags count. Without it, only a missing device
        /// or a missing cache does.
        /// </summary>
        public bool AcceleratedStatusFailedCheck()
        {
            if (this.IsAccelerated)
            {
                if (this.AcceleratedDeviceMissing || this.AcceleratedVolumeFailed ||
                    this.AcceleratedDiskFailed || this.CacheMissing || this.CacheSSDFailing
                 || this.CacheSSDFailed)
                    return true;
            }
            else if (this.AcceleratedDeviceMissing || this.CacheMissing)
                return true;

            return false;
        }

        /// <summary>
        /// A nonzero VolUsedAsCache means a cache volume exists. Nvcache is read without a null
        /// check, so callers expect it to be set.
        /// </summary>
        public bool IsCacheOn
        {
            get
            {
                return this.Nvcache.VolUsedAsCache != 0;
            }
        }

        /// <summary>
        /// True while an enable or disable is in progress; this blocks CanChangeMode and
        /// CanDisableCache.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                NVCacheMode mode = this.Nvcache.NvcacheMode;
                if (mode == NVCacheMode.EnableInProgress || mode == NVCacheMode.DisableInProgress)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Requires an existing cache volume and at least one acceleration candidate. Each read
        /// rebuilds the candidate list twice.
        /// </summary>
        public bool AccelerationDevicesAvailable
        {
            get
            {
                if (this.Helper.IsRaidSupported && this.Helper.SysData.IsNvcacheSupported && this.Nvcache != null && this.Nvcache.VolUsedAsCache != 0 &&
                    this.AccelerationCandidates != null && this.AccelerationCandidates.Count > 0)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// True when a cache volume is present and no accelerated handle is set, but the mode is
        /// neither Disabled nor Enabled. That combination is reported as the accelerated device
        /// being missing.
        /// </summary>
        public bool AcceleratedDeviceMissing
        {
            get
            {
                if (this.Helper.IsRaidSupported && this.Helper.SysData.IsNvcacheSupported && this.Nvcache != null && this.Nvcache.VolUsedAsCache != 0 &&
                    this.Nvcache.AcceleratedVolHandle == 0 && this.Nvcache.AcceleratedDiskHandle == 0 &&
                    this.Nvcache.NvcacheMode != NVCacheMode.Disabled && this.Nvcache.NvcacheMode != NVCacheMode.Enabled)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Depends only on the cache table's CacheHealth being CacheVolMissing, apart from the
        /// support checks.
        /// </summary>
        public bool CacheMissing
        {
            get
            {
                if (this.Helper.IsRaidSupported && this.Helper.SysData.IsNvcacheSupported && this.Nvcache != null && this.Nvcache.CacheHealth == NVCacheHealth.CacheVolMissing)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Looks the volume up by id and returns true only for RaidType.Recovery; an unknown id
        /// gives false. It expects the RAID level lookup to find the volume's level.
        /// </summary>
        public bool IsItemARecoveryVolume(uint id)
        {
            VolumeTable volTable = this.Helper.SysData.GetVolumeById(id);

            if (volTable != null)
            {
                RaidLevelTable aRaidLevelTable = this.Helper.SysData.GetRaidLevelById(volTable.RaidLevelId);

                if (aRaidLevelTable.RaidLevel == RaidType.Recovery)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Any change on the cache table, whatever the property, triggers a device rescan and
        /// re-raises the dependent computed properties, because none of these getters notify by
        /// themselves.
        /// </summary>
        private void NvcacheTable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs before the notifications, so bindings that re-read already see the new device
            // pair and its subscriptions.
            this.SetCachingDevices();

            OnPropertyChanged("NvcacheStatusDisplay");
            OnPropertyChanged("NvcacheAccelerateDisplay");
            OnPropertyChanged("CacheDisplay");
            OnPropertyChanged("CacheSerialNumberDisplay");
            OnPropertyChanged("CanEnableCache");
            OnPropertyChanged("CanDisableCache");
            OnPropertyChanged("CanResetSsdToAvailable");
            OnPropertyChanged("CanAccelerateDevice");
            OnPropertyChanged("CanChangeMode");
            OnPropertyChanged("CanDisassociate");
            OnPropertyChanged("CachePortStatusDisplay");
            OnPropertyChanged("AcceleratedDeviceDisplay");
            OnPropertyChanged("IsAccelerated");
            OnPropertyChanged("IsCacheOn");
            OnPropertyChanged("CacheDisk");
            OnPropertyChanged("CacheVolume");
            OnPropertyChanged("CacheArray");
            OnPropertyChanged("CacheDataVolume");
            OnPropertyChanged("IsDataVolumePresent");
            OnPropertyChanged("AccelerationModeDisplay");
            OnPropertyChanged("AcceleratedVolumeFailed");
            OnPropertyChanged("AcceleratedDiskFailed");
            OnPropertyChanged("AcceleratedStatusNormal");
            OnPropertyChanged("AcceleratedStatusFailed");
            OnPropertyChanged("AccelerateHelpLink");
        }

        /// <summary>
        /// Only changes to the device's StatusDisplay are forwarded; other property changes on the
        /// device are ignored.
        /// </summary>
        private void AcceleratedDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StatusDisplay")
            {
                OnPropertyChanged("CacheDisplay");
                OnPropertyChanged("CanEnableCache");
                OnPropertyChanged("CanDisableCache");
                OnPropertyChanged("NvcacheStatusDisplay");
                OnPropertyChanged("NvcacheAccelerateDisplay");
                OnPropertyChanged("AcceleratedVolumeFailed");
                OnPropertyChanged("AcceleratedDiskFailed");
                OnPropertyChanged("AcceleratedDeviceStatusDisplay");
                OnPropertyChanged("AcceleratedDeviceMissing");
                OnPropertyChanged("CanEnableCache");
                OnPropertyChanged("CanDisableCache");
                OnPropertyChanged("CanResetSsdToAvailable");
                OnPropertyChanged("CanAccelerateDevice");
                OnPropertyChanged("CanChangeMode");
                OnPropertyChanged("CanDisassociate");
                OnPropertyChanged("AccelerationModeDisplay");
                OnPropertyChanged("AcceleratedStatusNormal");
                OnPropertyChanged("AcceleratedStatusFailed");
                OnPropertyChanged("AccelerateHelpLink");
            }
        }

        /// <summary>
        /// Cache disk counterpart of AcceleratedDevice_PropertyChanged; it raises the cache health
        /// flags in place of the accelerated device flags.
        /// </summary>
        private void CacheDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StatusDisplay")
            {
                OnPropertyChanged("CacheDisplay");
                OnPropertyChanged("CanEnableCache");
                OnPropertyChanged("CanDisableCache");
                OnPropertyChanged("NvcacheStatusDisplay");
                OnPropertyChanged("NvcacheAccelerateDisplay");
                OnPropertyChanged("CacheMissing");
                OnPropertyChanged("CacheSSDFailing");
                OnPropertyChanged("CacheSSDFailed");
                OnPropertyChanged("CanEnableCache");
                OnPropertyChanged("CanDisableCache");
                OnPropertyChanged("CanResetSsdToAvailable");
                OnPropertyChanged("CanAccelerateDevice");
                OnPropertyChanged("CanChangeMode");
                OnPropertyChanged("CanDisassociate");
                OnPropertyChanged("AcceleratedStatusNormal");
                OnPropertyChanged("AcceleratedStatusFailed");
                OnPropertyChanged("AccelerateHelpLink");
            }
        }

        /// <summary>
        /// Of the properties here, only CanEnableCache is re-raised for this Helper change.
        /// </summary>
        private void Helper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CanSupportNVCaching")
            {
                OnPropertyChanged("CanEnableCache");
            }
        }

        /// <summary>
        /// Creates the cache on the chosen SSD after ValidateCacheVolumeData has normalized the
        /// request. When there is room, it first creates a plain volume on the SSD (createExtra).
        /// The cache volume, flagged IsNVCacheVolCreate with Size 0, then takes the second
        /// generated name, or the first if no extra volume was made. Returns false if validation,
        /// name generation or any ApplyAction fails.
        /// </summary>
        public static bool CreateCacheVolume(NVCacheAction action)
        {
            bool status = false;
            UIHelper helper = UIHelper.TheHelper;

            // Each static entry point needs at least one cache table in Helper.Nvcs and uses the
            // first one.
            UINvcacheTable nvcache = ((helper.Nvcs != null) && (helper.Nvcs.Count > 0)) ? helper.Nvcs[0] : null;
            if (nvcache == null)
                return false;

            if (ValidateCacheVolumeData(ref action) == true)
            {
                uint numVols = 2;
                // If fewer than two free names come back, the method stops before creating
                // anything.
                Collection<string> volNames = DataHelper.GenerateVolumeNames(helper.SysData, numVols);
                if (volNames.Count < numVols)
                    return false;

                DiskTable cacheSsd = helper.SysData.GetDiskById((uint)action.CacheDisk);
                bool createExtra = false;

                if (cacheSsd != null)
                {
                    // Space outside partitions in MB, computed with unsigned arithmetic.
                    uint unallocatedSpace = cacheSsd.TotalMB - (uint)cacheSsd.UsedPartitionSpaceInMB;

                    VolumeCreate create = new VolumeCreate();
                    create.VolumeName = volNames[0];
                    create.RaidLevel = action.CacheVolumeRaidLevel;
                    create.StripSize = action.CacheStripSize;
                    create.NonSourceDisks.Add((uint)action.CacheDisk);
                    create.IsNVCacheVolCreate = false;

                    // A partitioned SSD with at least 19046 MB free gets an extra volume sized to
                    // leave room for the cache. Example: TotalMB 240000, 100000 MB partitioned,
                    // CacheSize 65536. Unallocated is 140000, which is not below 65536, so Size =
                    // 240000 - 65536 = 174464. A CacheSize of 19046 would give 220954 instead.
                    if (cacheSsd.HasPartition == true && unallocatedSpace >= 19046)
                    {
                        if (action.CacheSize == 19046)
                            create.Size = cacheSsd.TotalMB - 19046;
                        else if (unallocatedSpace < MaxCacheSizeMB)
                            create.Size = (uint)cacheSsd.UsedPartitionSpaceInMB;
                        else
                            create.Size = cacheSsd.TotalMB - MaxCacheSizeMB;

                        BaseAction baseCreateData = create;
                        status = helper.ApplyAction(ref baseCreateData);
                        if (status == false)
                            return status;

                        createExtra = true;
                    }
                    else if (action.CacheSize != 0 && unallocatedSpace > action.CacheSize && (cacheSsd.TotalMB - action.CacheSize) >= 2 * 1024)
                    {
                        if (cacheSsd.HasPartition && (action.CacheSize > 19046 || action.CacheSize == 0))
                            create.Size = (uint)cacheSsd.UsedPartitionSpaceInMB;
                        else
                            create.Size = cacheSsd.TotalMB - action.CacheSize;

                        BaseAction baseCreateData = create;
                        status = helper.ApplyAction(ref baseCreateData);
                        if (status == false)
                            return status;

                        createExtra = true;
                    }
                }

                // A partitioned SSD must have received the extra volume. If it did not, the
                // request fails with SptNotEnoughRoomForCacheOnRST before any cache volume is
                // created.
                if (cacheSsd.HasPartition && createExtra == false)
                {
                    action.Error = SdiError.SptNotEnoughRoomForCacheOnRST;
                    return false;
                }

                VolumeCreate cacheCreate = new VolumeCreate();
                cacheCreate.VolumeName = createExtra ? volNames[1] : volNames[0];
                cacheCreate.RaidLevel = action.CacheVolumeRaidLevel;
                cacheCreate.StripSize = action.CacheStripSize;
                cacheCreate.Size = 0;
                cacheCreate.NonSourceDisks.Add((uint)action.CacheDisk);
                cacheCreate.IsNVCacheVolCreate = true;

                BaseAction baseCacheCreateData = cacheCreate;
                status = helper.ApplyAction(ref baseCacheCreateData);
                // The error is copied whether or not the call succeeded, so the caller always sees
                // the result of the final step.
                action.Error = baseCacheCreateData.Error;
                if (status == false)
                    return status;
            }

            return status;
        }

        /// <summary>
        /// Normalizes the request in place. Only RAID 0 is accepted, and the strip size is always
        /// replaced by the level's default.
        /// </summary>
        private static bool ValidateCacheVolumeData(ref NVCacheAction action)
        {
            // Returns false at the first failed check. Changes already made in place stay applied,
            // such as the replaced strip size or a disk chosen on the caller's behalf.
            UIHelper helper = UIHelper.TheHelper;

            UINvcacheTable nvcache = ((helper.Nvcs != null) && (helper.Nvcs.Count > 0)) ? helper.Nvcs[0] : null;
            if (nvcache == null)
                return false;

            if (String.IsNullOrEmpty(action.CacheVolumeName) == true)
                return false;

            if (action.CacheVolumeRaidLevel != RaidType.Raid0)
                return false;

            RaidLevelTable raidTable = helper.SysData.GetRaidLevelByRaidType(action.CacheVolumeRaidLevel);
            if (raidTable == null)
                return false;

            action.CacheStripSize = raidTable.DefaultStripSize;

            bool status = false;
            // A negative CacheDisk means no disk was chosen, so the first qualifying SSD is taken,
            // and the request fails if there is none. A given id must match one of
            // AvailableCachingDevices.
            if (action.CacheDisk < 0)
            {
                if (nvcache.AvailableCachingDevices != null && nvcache.AvailableCachingDevices.Count > 0)
                {
                    action.CacheDisk = (int)nvcache.AvailableCachingDevices[0].Id;
                    status = true;
                }
            }
            else
            {
                foreach (BaseUITable uiDisk in nvcache.AvailableCachingDevices)
                {
                    if (uiDisk.Id == action.CacheDisk)
                    {
                        status = true;
                        break;
                    }
                }
            }

            if (status == false)
                return false;

            // The disk is looked up again in SysData so its total size can be read.
            DiskTable cacheSsd = helper.SysData.GetDiskById((uint)action.CacheDisk);
            if (cacheSsd == null)
                return false;

            if (action.CacheSize == 0)  // Determine the best cache size to create.
            {
                // An SSD over 65536 MB gets a 65536 MB cache, and a smaller one keeps 0. Example:
                // TotalMB 240000 gives 65536; TotalMB 30000 gives 0.
                action.CacheSize = (cacheSsd.TotalMB > MaxCacheSizeMB) ? MaxCacheSizeMB : 0;
            }

            // Sizes from 19046 MB up to the SSD's size pass, and 0 is also let through. Example: a
            // requested 10000 fails, and so does 300000 on a 240000 MB SSD.
            if (action.CacheSize < 19046 || action.CacheSize > cacheSsd.TotalMB)
            {
                if (action.CacheSize != 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the extra-space data volume first, then the cache volume, stopping at the first
        /// failure. Returns false when there is no cache volume, even if the data volume was just
        /// deleted.
        /// </summary>
        public bool ResetCacheDiskToAvailableAction()
        {
            if (this.CacheDataVolume != null)
            {
                BaseAction baseDataAction = new VolumeDelete(this.CacheDataVolume.Id);
                if (UIHelper.TheHelper.ApplyAction(ref baseDataAction) == false)
                    return false;
            }

            if (this.CacheVolume != null)
            {
                BaseAction baseVolAction = new VolumeDelete(this.CacheVolume.Id);
                return UIHelper.TheHelper.ApplyAction(ref baseVolAction);
            }

            return false;
        }

        /// <summary>
        /// Needs a cache table in Helper.Nvcs. Once validation passes, the action goes to
        /// ApplyAction unchanged and its result is returned.
        /// </summary>
        public static bool AccelerateDiskAction(NVCacheAccelerateDisk action)
        {
            bool status = true;

            UIHelper helper = UIHelper.TheHelper;

            UINvcacheTable nvcache = ((helper.Nvcs != null) && (helper.Nvcs.Count > 0)) ? helper.Nvcs[0] : null;
            if (nvcache == null)
                return false;

            if (ValidateAccelerateDiskAction(ref action) == true)
            {
                BaseAction baseAction = action;
                status = helper.ApplyAction(ref baseAction);
                if (status == false)
                    return status;
            }

            return status;
        }

        /// <summary>
        /// Checks only that the action object is present.
        /// </summary>
        private static bool ValidateAccelerateDiskAction(ref NVCacheAccelerateDisk action)
        {
            if (action == null)
                return false;

            return true;
        }

        /// <summary>
        /// Volume counterpart of AccelerateDiskAction; it applies an NVCacheSetMode request.
        /// </summary>
        public static bool AccelerateVolumeAction(NVCacheSetMode action)
        {
            bool status = true;

            UIHelper helper = UIHelper.TheHelper;

            UINvcacheTable nvcache = ((helper.Nvcs != null) && (helper.Nvcs.Count > 0)) ? helper.Nvcs[0] : null;
            if (nvcache == null)
                return false;

            if (ValidateAccelerateVolumeAction(ref action) == true)
            {
                BaseAction baseAction = action;
                status = helper.ApplyAction(ref baseAction);
                if (status == false)
                    return status;
            }

            return status;
        }

        private static bool ValidateAccelerateVolumeAction(ref NVCacheSetMode action)
        {
            if (action == null)
                return false;

            return true;
        }

        /// <summary>
        /// Builds a request that sets the accelerated item's mode to Disabled, choosing the request
        /// from the table's handles rather than from AcceleratedDevice. When both handles are set,
        /// the volume request replaces the disk request.
        /// </summary>
        public bool DisableAccelerationAction()
        {
            BaseAction action = null;

            if (this.Nvcache == null)
                return false;

            if (this.Nvcache.AcceleratedDiskHandle != 0)
            {
                NVCacheAccelerateDisk disk = new NVCacheAccelerateDisk();
                disk.DiskId = this.Nvcache.AcceleratedDiskHandle;
                disk.NewMode = NVCacheMode.Disabled;

                action = disk;
            }

            if (this.Nvcache.AcceleratedVolHandle != 0)
            {
                NVCacheSetMode vol = new NVCacheSetMode();
                vol.VolumeId = this.Nvcache.AcceleratedVolHandle;
                vol.NewMode = NVCacheMode.Disabled;

                action = vol;
            }

            return Helper.ApplyAction(ref action);
        }

        /// <summary>
        /// Detaches the cache volume identified by VolUsedAsCache with an NVCacheDisassociate
        /// request.
        /// </summary>
        public bool DisassociateAction()
        {
            BaseAction action = null;

            if (this.Nvcache == null)
                return false;

            action = new NVCacheDisassociate(this.Nvcache.VolUsedAsCache);

            return Helper.ApplyAction(ref action);
        }

        /// <summary>
        /// Picks a disk or volume request from the runtime type of AcceleratedDevice but takes the
        /// id from the table's handle. The device found by SetCachingDevices and the table's
        /// handles therefore have to agree.
        /// </summary>
        public bool SwitchAccelerationModeAction(NVCacheMode newMode)
        {
            BaseAction action = null;

            if (this.Nvcache == null)
                return false;

            UIDiskTable uiDisk = this.AcceleratedDevice as UIDiskTable;
            if (uiDisk != null)
            {
                NVCacheAccelerateDisk disk = new NVCacheAccelerateDisk();
                disk.DiskId = this.Nvcache.AcceleratedDiskHandle;
                disk.NewMode = newMode;

                action = disk;
            }

            UIVolumeTable uiVol = this.AcceleratedDevice as UIVolumeTable;
            if (uiVol != null)
            {
                NVCacheSetMode vol = new NVCacheSetMode();
                vol.VolumeId = this.Nvcache.AcceleratedVolHandle;
                vol.NewMode = newMode;

                action = vol;
            }

            return Helper.ApplyAction(ref action);
        }
    }
}
