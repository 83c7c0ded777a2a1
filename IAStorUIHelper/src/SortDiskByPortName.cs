using System;
using System.Collections.Generic;

namespace IAStorUIHelper
{
    /// <summary>
    /// Orders disks by the name of the port they are on.
    /// </summary>
    public class SortDiskByPortName : IComparer<UIDiskTable>
    {
        public int Compare(UIDiskTable x, UIDiskTable y)
        {
            return String.Compare(x.Port.Name, y.Port.Name, StringComparison.CurrentCulture);
        }
    }
}
