using System.Collections.ObjectModel;
using IAStorUtil;

namespace IAStorUIHelper
{
    /// <summary>
    /// View model of an array with its volumes and disks, the model's tables whose ArrayId is the
    /// array's Id.
    /// </summary>
    public class UIArrayTable : BaseUITable
    {
        public UIArrayTable(ArrayTable array)
            : base(array)
        {
            ArrayVolumes = new ObservableCollection<UIVolumeTable>();
            ArrayDisks = new ObservableCollection<UIArrayDiskTable>();
            UpdateArrayVolumes();
            UpdateArrayDisks();
        }

        public ArrayTable Array
        {
            get { return this.BaseTable as ArrayTable; }
        }

        public ObservableCollection<UIVolumeTable> ArrayVolumes
        {
            get;
            private set;
        }

        public ObservableCollection<UIArrayDiskTable> ArrayDisks
        {
            get;
            private set;
        }

        public bool OnPortMultiplier
        {
            get
            {
                foreach (UIArrayDiskTable disk in ArrayDisks)
                {
                    if (disk.OnPortMultiplier)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// A volume of the array is not in a normal state, or one of its disks is not healthy.
        /// </summary>
        public bool HasStatusEvent
        {
            get
            {
                foreach (UIVolumeTable volume in ArrayVolumes)
                {
                    if (volume.Volume.State != VolumeState.Normal)
                    {
                        return true;
                    }
                }

                foreach (UIArrayDiskTable disk in ArrayDisks)
                {
                    if (disk.HasStatusEvent)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The array has free space and nothing in it has a status event.
        /// </summary>
        public bool CanAddVolume
        {
            get { return Array.FreeSize > 0 && !HasStatusEvent; }
        }

        public void UpdateArrayVolumes()
        {
            ArrayVolumes.Clear();
            foreach (VolumeTable volume in Helper.SysData.Volumes)
            {
                if (volume.ArrayId == Array.Id)
                {
                    ArrayVolumes.Add(new UIVolumeTable(volume));
                }
            }

            UpdateDiskAndVolumeHelpers();
        }

        public void UpdateArrayDisks()
        {
            ArrayDisks.Clear();
            foreach (DiskTable disk in Helper.SysData.Disks)
            {
                if (disk.ArrayId == Array.Id)
                {
                    ArrayDisks.Add(new UIArrayDiskTable(disk));
                }
            }

            UpdateDiskAndVolumeHelpers();
        }

        /// <summary>
        /// Raises the array's values that follow from its disks and volumes.
        /// </summary>
        public void UpdateDiskAndVolumeHelpers()
        {
            OnPropertyChanged("OnPortMultiplier");
            OnPropertyChanged("HasStatusEvent");
            OnPropertyChanged("CanAddVolume");
        }
    }
}
