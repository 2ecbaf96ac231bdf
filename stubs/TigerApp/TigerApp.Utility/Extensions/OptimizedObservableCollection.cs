// Stand-in for the maker's TigerApp.Utility library (not available): observable collections that
// add many items with one change notification.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace TigerApp.Utility.Extensions
{
    public class OptimizedObservableCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    /// <summary>
    /// Key/value pairs in order, shown as a list by the views.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : OptimizedObservableCollection<KeyValuePair<TKey, TValue>>
    {
    }
}
