/*
 * Adds a batch to an ObservableCollection, raising one Add notification instead of one per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ElraVo
{
    public class FasterObservableCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> enumerable)
        {
            // Throws if called from inside a CollectionChanged handler.
            CheckReentrancy();

            var startingIndex = Count;

            foreach (var i in enumerable)
            {
                // Adding to Items skips the per-item change events.
                Items.Add(i);
            }

            // The starting index is the old Count, so listeners know where the new block begins.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<T>(enumerable), startingIndex));
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        }
    }
}
