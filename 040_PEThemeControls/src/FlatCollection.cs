/*
 * Observable list whose ResetTo replaces all contents through the inner Items list, raising Count,
 * indexer and a single Reset notification instead of one event per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace PETheme.Controls
{
    internal class FlatCollection : ObservableCollection<object>
    {
        public void ResetTo(IList<object> items)
        {
            Items.Clear();
            foreach (object item in items)
                Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
