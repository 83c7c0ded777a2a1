using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IAStorUIHelper
{
    /// <summary>
    /// An ObservableCollection that can be put in order; each item is moved, so bound views
    /// follow.
    /// </summary>
    public class SortedObservableCollection<T> : ObservableCollection<T>
    {
        public void Sort(IComparer<T> comparer)
        {
            List<T> sorted = new List<T>(this);
            sorted.Sort(comparer);
            for (int index = 0; index < sorted.Count; ++index)
            {
                int oldIndex = IndexOf(sorted[index]);
                if (oldIndex != index)
                {
                    Move(oldIndex, index);
                }
            }
        }
    }
}
