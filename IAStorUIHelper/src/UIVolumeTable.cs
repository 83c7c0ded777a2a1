using System.ComponentModel;
using IAStorUtil;

namespace IAStorUIHelper
{
    /// <summary>
    /// View model of a volume; StatusDisplay is raised when its state changes.
    /// </summary>
    public class UIVolumeTable : BaseUITable
    {
        public UIVolumeTable(VolumeTable volume)
            : base(volume)
        {
            volume.PropertyChanged += new PropertyChangedEventHandler(this.Volume_PropertyChanged);
        }

        public VolumeTable Volume
        {
            get { return this.BaseTable as VolumeTable; }
        }

        public string StatusDisplay
        {
            get { return Volume.State.ToString(); }
        }

        public string AccelerationModeDisplay
        {
            get { return GetAccelerationModeDisplay(cache => cache.AcceleratedVolHandle); }
        }

        /// <summary>
        /// A volume in a normal state that is neither the cache nor the data volume beside it.
        /// </summary>
        public bool IsAccelerationCandidate()
        {
            return !Volume.IsNVCache && !Volume.IsExtraSpaceVol && Volume.State == VolumeState.Normal;
        }

        private void Volume_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "State")
            {
                OnPropertyChanged("StatusDisplay");
            }
        }
    }
}
