using System.ComponentModel;
using IAStorUtil;

namespace IAStorUIHelper
{
    /// <summary>
    /// View model of a disk; StatusDisplay and HasStatusEvent are raised when its state changes.
    /// </summary>
    public class UIDiskTable : BaseUITable
    {
        public UIDiskTable(DiskTable disk)
            : base(disk)
        {
            disk.PropertyChanged += new PropertyChangedEventHandler(this.Disk_PropertyChanged);
        }

        public DiskTable Disk
        {
            get { return this.BaseTable as DiskTable; }
        }

        public PortTable Port
        {
            get { return Helper.SysData.GetPortById(Disk.PortId); }
        }

        public string Name
        {
            get { return Disk.Model; }
        }

        public bool OnPortMultiplier
        {
            get { return Disk.OnPortMultiplier; }
        }

        public bool HasStatusEvent
        {
            get { return Disk.State != DiskState.Healthy; }
        }

        public string StatusDisplay
        {
            get { return Disk.State.ToString(); }
        }

        public string SerialNumberDisplay
        {
            get { return Disk.SerialNumber; }
        }

        public string AccelerationModeDisplay
        {
            get { return GetAccelerationModeDisplay(cache => cache.AcceleratedDiskHandle); }
        }

        private void Disk_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "State")
            {
                OnPropertyChanged("StatusDisplay");
                OnPropertyChanged("HasStatusEvent");
            }
        }
    }
}
