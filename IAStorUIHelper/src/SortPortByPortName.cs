/*
 * Comparer for SortedObservableCollection.Sort that orders port view models by port name, using
 * the current culture's rules.
 */
using System;
using System.Collections.Generic;

namespace IAStorUIHelper
{
    /// <summary>
    /// Orders ports by their names.
    /// </summary>
    public class SortPortByPortName : IComparer<UIPortTable>
    {
        public int Compare(UIPortTable x, UIPortTable y)
        {
            // Null names sort first, and the culture-aware order can differ between user locales.
            return String.Compare(x.Port.Name, y.Port.Name, StringComparison.CurrentCulture);
        }
    }
}
