/*
 * Adds an item by queuing the Add on the application dispatcher, so the item appears later, not
 * when AddOnUI returns; it needs Application.Current.
 */
using System.Collections.Generic;
using PECore;
using System.Windows;
using System.Windows.Threading;

namespace PECommon.Helpers
{
    public static class CollectionHelper
    {
        public static void AddOnUI<T>(this ICollection<T> collection, T item)
        {
            void func() => collection.Add(item);
            Application.Current.Dispatcher.BeginInvoke(func);
        }
    }
}
