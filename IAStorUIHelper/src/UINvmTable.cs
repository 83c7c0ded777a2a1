/*
 * Wraps an NvmTable for UI binding, turning its Health, State and MissingVolume values into
 * display strings and into the booleans that gate cache actions and status indicators. Every
 * property is computed on each read from the wrapped table and from Helper's system data, arrays
 * and disks, and none of the results are stored. The constructor hooks the table's PropertyChanged
 * event. The callback then raises change notifications for each derived property that reads the
 * changed field, so bound views query it again. AccelerationItems builds the list of volumes and
 * disks that can be accelerated, and CanEnable needs that list to be non-empty.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;

using IAStorUtil;
using IAStorUtil.TableConverters;

namespace IAStorUIHelper
{
    public class UINvmTable : BaseUITable
    {
        #region Constructors

        /// <summary>
        /// The subscription makes NvmTable_PropertyChanged run on each change that nt reports,
        /// translating raw field names into the derived names declared below.
        /// </summary>
        public UINvmTable(NvmTable nt)
            : base(nt)
        {
            nt.PropertyChanged += new PropertyChangedEventHandler(NvmTable_PropertyChanged);
        }

        #endregion Constructors

        #region Properties
        public NvmTable Nvm
        {
            get
            {
                // The as cast yields null when BaseTable is not an NvmTable, and the properties
                // below dereference Nvm without a check, so BaseTable has to hold the NvmTable
                // given to the constructor.
                return BaseTable as NvmTable;
            }
        }

        public String StatusDisplay
        {
            get
            {

                return NvmTableConverters.GetNvmStatusString(Nvm);
            }
        }

        public String ModeDisplay
        {
            get
            {

                return NvmTableConverters.GetNvmModeString(Nvm);
            }
        }

        public String StatusDetailsDisplay
        {
            get
            {

                return NvmTableConverters.GetNvmDetailsString(Nvm, Helper.SysData);
            }
        }

        public NvmCachedTableType CachedTableType
        {
            get
            {
                // This is looked up from system data by the associated device id on each read, and
                // the callback raises no change notification under this name.
                return Helper.SysData.GetNvmCachedTableType(Nvm.AssociatedDeviceId);
            }
        }

        public String DisplaySizeMB
        {
            get
            {

                // This is formatted with the current culture, while AutomationName uses the
                // invariant culture. Both size strings are refreshed when FlashSizeMB changes.
                return NvmTableConverters.GetDisplayTotalSizeMB(Nvm, CultureInfo.CurrentCulture);
            }
        }

        public String DisplaySizeGB
        {
            get
            {

                return NvmTableConverters.GetDisplayTotalSizeGB(Nvm, CultureInfo.CurrentCulture);
            }
        }

        // Belows are for Action buttons
        public bool CanDisassociate
        {
            // True for any of the three failure states or when the cached volume is missing,
            // whatever the admin rights or health.
            get
            {
                if ((Nvm.State == NvmState.InitializationFailed) ||
                     (Nvm.State == NvmState.InvalidCache) ||
                     (Nvm.State == NvmState.Degraded) ||
                     (Nvm.MissingVolume == true))
                {
                    return true;
                }

                return false;
            }
        }

        public bool CanEnable
        {
            get
            {
                // All five conditions must hold. AccelerationItems is rebuilt on this read, so the
                // check walks all arrays and disks, and with no candidate volume or disk enabling
                // is not offered.
                if (true == Helper.AdminUser &&
                    (Nvm.MissingVolume == false) &&
                    Nvm.Health == NvmHealth.OK &&
                    Nvm.State == NvmState.Ready &&
                    AccelerationItems.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// ShouldEnable mirrors CanEnable, which is why the callback raises both names together.
        /// </summary>
        public bool ShouldEnable
        {
            get { return CanEnable; }
        }

        public Collection<BaseUITable> AccelerationItems
        {
            get
            {
                // A new collection is built on every read, so callers get a snapshot. i counts
                // system items already placed at the front, so each new system volume or disk goes
                // right after the previous one and the front block keeps discovery order.
                Collection<BaseUITable> collection = new Collection<BaseUITable>();
                int i = 0;
                foreach (UIArrayTable array in Helper.Arrays)
                {
                    //for no port multiplier volume is only one in array volumes
                    if (array.ArrayVolumes.Count == 1 && !array.OnPortMultiplier)
                    {
                        foreach (UIVolumeTable volume in array.ArrayVolumes)
                        {
                            // Only arrays holding exactly one volume and not on a port multiplier
                            // contribute, and that single volume goes to the front when it is the
                            // system volume.
                            if (volume.Volume.SystemVolume == true)
                            {
                                collection.Insert(i, volume);
                                i++;
                            }
                            else
                                collection.Add(volume);
                        }
                    }
                }
                foreach (UIDiskTable disk in Helper.AvailableDisks)
                {
                    // SSDs are skipped entirely. A system disk goes to the front even on a port
                    // multiplier, while other disks are appended only when off one. Example:
                    // single-volume arrays with system volume V1 and data volume V2 give [V1, V2];
                    // system HDD D1 is inserted at i=1 giving [V1, D1, V2]; HDD D2 is appended
                    // giving [V1, D1, V2, D2].
                    if (disk.Disk.SystemDisk == true && !disk.Disk.IsSsd)
                    {
                        collection.Insert(i, disk);
                        i++;
                    }
                    else if (!disk.OnPortMultiplier && !disk.Disk.IsSsd)
                        collection.Add(disk);
                }
                return collection;
            }
        }

        public void UpdateAccelerationItems()
        {
            // Raises only the AccelerationItems name so bindings rebuild the list; it raises
            // nothing for CanEnable or ShouldEnable, which also read the list.
            OnPropertyChanged("AccelerationItems");
        }


        public bool CanChangeMode
        {
            get
            {
                if (true == Helper.AdminUser)
                {
                    if (Nvm.MissingVolume == false)
                    {

                        // Two paths allow a mode change: an OK cache that is Disabled or
                        // DisabledSafe, or a Ready cache whose health is Warning. Critical health
                        // or any other state falls through to false.
                        if ((Nvm.Health == NvmHealth.OK) &&
                            ((Nvm.State == NvmState.Disabled) ||
                             (Nvm.State == NvmState.DisabledSafe)))
                        {
                            return true;
                        }
                        else if ((Nvm.Health == NvmHealth.Warning) &&
                            (Nvm.State == NvmState.Ready))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public bool CanEnableSafeMode
        {
            get
            {
                if (true == Helper.AdminUser)
                {
                    // && binds tighter than ||, so this reads (Warning and Ready) or (OK and
                    // (Ready or Disabled)). Unlike CanChangeMode, MissingVolume is not checked
                    // here and DisabledSafe is not accepted.
                    if ((Nvm.Health == NvmHealth.Warning) &&
                        (Nvm.State == NvmState.Ready) ||
                        ((Nvm.Health == NvmHealth.OK) &&
                        ((Nvm.State == NvmState.Ready) ||
                         (Nvm.State == NvmState.Disabled))))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool CanEnablePerformanceMode
        {
            get
            {
                if ((true == Helper.AdminUser) && (Nvm.Health == NvmHealth.OK))
                {
                    if ((Nvm.State == NvmState.Ready) ||
                        (Nvm.State == NvmState.DisabledSafe))
                    {
                        // Within the two allowed states, this rejects only DisabledSafe when the
                        // associated device is a recovery volume; a Ready cache with OK health is
                        // always accepted.
                        if ((Nvm.State != NvmState.Ready) &&
                            (IsItemARecoveryVolume(Nvm.AssociatedDeviceId)))
                        {
                            return false;
                        }

                        return true;
                    }
                }

                return false;
            }
        }

        public bool CanDisable
        {
            get
            {
                // Disable is offered while the cache is Ready, Disabled or DisabledSafe, and the
                // volume is present. Health is not checked.
                if ((true == Helper.AdminUser) && (false == Nvm.MissingVolume))
                {
                    if ((Nvm.State == NvmState.Ready) ||
                        (Nvm.State == NvmState.Disabled) ||
                        (Nvm.State == NvmState.DisabledSafe))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        //Warning occurs when :
        //Nvm health is warning
        //Nvm is degraded, invalidcache,or initialization failed
        //Recovery volume missing
        public bool InWarningState
        {
            get
            {
                // Warning health is enough on its own, while OK health also needs one of the
                // listed conditions. Critical or any other health gives false here, leaving
                // Critical to InErrorState.
                if (Nvm.Health == NvmHealth.Warning)
                    return true;
                else if (Nvm.Health == NvmHealth.OK)
                {
                    if (Nvm.MissingVolume == true ||
                         Nvm.State == NvmState.Degraded ||
                            Nvm.State == NvmState.InvalidCache ||
                            Nvm.State == NvmState.InitializationFailed)
                        return true;
                }

                return false;
            }
        }

        public bool InErrorState
        {
            get
            {
                if (Nvm.Health == NvmHealth.Critical)
                    return true;

                return false;
            }
        }

        public bool InIssueState
        {
            get
            {
                // The two states never overlap, because a warning needs Warning or OK health and
                // an error needs Critical health.
                if (InWarningState || InErrorState)
                    return true;
                return false;
            }
        }

        public bool InNormalState
        {
            get
            {
                return !InIssueState;
            }
        }
        #endregion Properties

        #region Methods
        public override string ToString()
        {
            // Returns the part number, so any plain text rendering of the item shows it.
            return Nvm.PartNo;
        }

        #endregion Methods

        #region Automation Methods
        public override string AutomationName
        {

            get
            {
                // The invariant culture keeps the automation name the same in every locale; part
                // number X gives NVMPartX.
                return String.Format(CultureInfo.InvariantCulture, "NVMPart{0}", Nvm.PartNo);
            }
        }
        #endregion Automation Methods

        #region Internal methods
        public bool IsItemARecoveryVolume(UInt32 id)
        {
            // Returns false when no volume has this id. Otherwise the volume's RAID level record
            // decides, and only RaidType.Recovery counts.
            VolumeTable vt = Helper.SysData.GetVolumeById(id);
            if (null != vt)
            {
                RaidLevelTable rt = Helper.SysData.GetRaidLevelById(vt.RaidLevelId);
                if (rt.RaidLevel == RaidType.Recovery)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Callbacks
        private void NvmTable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each raw field name maps to every derived property whose getter reads it, so a
            // binding to CanEnable, for example, refreshes when State, Health or MissingVolume
            // changes. A new derived property must be added to the branch of each field it reads.
            // Changes under names not listed here raise nothing.
            if (e.PropertyName == "Health")
            {
                OnPropertyChanged("CanEnablePerformanceMode");
                OnPropertyChanged("CanEnableSafeMode");
                OnPropertyChanged("CanChangeMode");
                OnPropertyChanged("CanEnable");
                OnPropertyChanged("ShouldEnable");
                OnPropertyChanged("StatusDetailsDisplay");
                OnPropertyChanged("StatusDisplay");
                OnPropertyChanged("InWarningState");
                OnPropertyChanged("InErrorState");
                OnPropertyChanged("InIssueState");
                OnPropertyChanged("InNormalState");
            }
            else if (e.PropertyName == "MissingVolume")
            {
                OnPropertyChanged("CanDisassociate");
                OnPropertyChanged("ModeDisplay");
                OnPropertyChanged("StatusDetailsDisplay");
                OnPropertyChanged("CanDisable");
                OnPropertyChanged("CanChangeMode");
                OnPropertyChanged("CanEnable");
                OnPropertyChanged("ShouldEnable");
                OnPropertyChanged("InWarningState");
                OnPropertyChanged("InIssueState");
                OnPropertyChanged("InNormalState");
            }
            else if (e.PropertyName == "State")
            {
                OnPropertyChanged("CanDisable");
                OnPropertyChanged("ModeDisplay");
                OnPropertyChanged("CanEnablePerformanceMode");
                OnPropertyChanged("CanEnableSafeMode");
                OnPropertyChanged("ShouldEnable");
                OnPropertyChanged("CanEnable");
                OnPropertyChanged("CanChangeMode");
                OnPropertyChanged("CanDisassociate");
                OnPropertyChanged("StatusDetailsDisplay");
                OnPropertyChanged("InWarningState");
                OnPropertyChanged("InIssueState");
                OnPropertyChanged("InNormalState");
                OnPropertyChanged("StatusDisplay");
            }
            else if (e.PropertyName == "FlashSizeMB")
            {
                // Both size strings derive from the flash size, so both are refreshed together.
                OnPropertyChanged("DisplaySizeMB");
                OnPropertyChanged("DisplaySizeGB");
            }
            else if (e.PropertyName == "AssociatedDeviceId")
            {
                // CanEnablePerformanceMode is raised again because its recovery-volume check looks
                // up this id.
                OnPropertyChanged("CanEnablePerformanceMode");
            }
        }

        #endregion Callbacks
    }
}
