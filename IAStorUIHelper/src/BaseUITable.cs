using System;
using System.ComponentModel;
using System.Globalization;
using IAStorUtil;
using IAStorUtil.TableConverters;
using Strings = IAStorUIHelper.L10N.IAStorUIHelper;

namespace IAStorUIHelper
{
    /// <summary>
    /// View model of one table of the storage model; its displays are worked out from the table
    /// and the helper's model on every read.
    /// </summary>
    public class BaseUITable : INotifyPropertyChanged
    {
        public BaseUITable(BaseTable table)
        {
            BaseTable = table;
        }

        public BaseTable BaseTable
        {
            get;
            private set;
        }

        public UIHelper Helper
        {
            get
            {
                return UIHelper.TheHelper;
            }
        }

        public uint Id
        {
            get
            {
                return BaseTable.Id;
            }
        }

        /// <summary>
        /// The name UI automation finds the item by: its kind and its Id.
        /// </summary>
        public virtual string AutomationName
        {
            get
            {
                return GetType().Name + Id.ToString(CultureInfo.InvariantCulture);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string value)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(value));
            }
        }

        /// <summary>
        /// The acceleration mode line of a device: the mode of the cache table whose handle, as
        /// read by acceleratedHandle, is this Id, or none.
        /// </summary>
        protected string GetAccelerationModeDisplay(Func<NVCacheTable, uint> acceleratedHandle)
        {
            string mode = Strings.UH_10_5_81;
            foreach (NVCacheTable cache in Helper.SysData.Nvcs)
            {
                if (acceleratedHandle(cache) == Id)
                {
                    mode = NvcacheTableConverters.GetCacheModeString(cache, CultureInfo.CurrentCulture);
                }
            }

            return String.Format(CultureInfo.CurrentCulture, Strings.UH_10_5_6, mode);
        }
    }
}
