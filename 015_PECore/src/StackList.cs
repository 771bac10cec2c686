/*
 * A list used as a most-recent-first stack with a size cap. Push puts the newest item at index 0,
 * drops earlier entries equal to it, then trims the tail beyond StackLimit. Equality is checked on
 * clones of both items and relies on the element type's Equals. ToObservableCollection hands out
 * clones rather than the stored items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace PECore
{
    /// <summary>
    /// Stack and List
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class StackList<T> : List<T> where T : ICloneable
    {
        /// <summary>
        /// Stack limit of items, save in list
        /// </summary>
        public int StackLimit { get; set; }

        /// <summary>
        /// Push
        /// </summary>
        /// <param name="item"></param>
        public void Push(T item)
        {
            if (Count == 0)
            {
                // The first item needs neither a duplicate check nor trimming.
                Add(item);
            }
            else
            {
                for (int i = 0; i < Count; i++)
                {
                    // Both sides are cloned only for the comparison; the copies are discarded
                    // afterwards.
                    var itemCopy = (T)item.Clone();
                    var entryCopy = (T)this[i].Clone();
                    if (itemCopy.Equals(entryCopy))
                    {
                        Remove(this[i]);
                    }
                }
                Insert(0, item);

                // Trimming runs after the insert, so with a limit of 5 a sixth distinct item
                // pushes the oldest out.
                NormilizeSizeOfStack();
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public StackList()
        {
            StackLimit = 5;
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="list"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public StackList(StackList<T> list)
        {
            if (list == null) throw new ArgumentNullException(nameof(list));
            // The limit and the same items are copied over, without cloning them.
            StackLimit = list.StackLimit;

            foreach (var item in list)
            {
                Add(item);
            }
        }

        public ObservableCollection<T> ToObservableCollection()
        {
            var collection = new ObservableCollection<T>();
            for (int i = 0; i < Count; i++)
            {
                collection.Add((T)this[i].Clone());
            }
            return collection;
        }

        /// <summary>
        /// Normilize size of stack
        /// </summary>
        public void NormilizeSizeOfStack()
        {
            // Entries from index StackLimit onward are the oldest, because Push always inserts at
            // the front.
            if (Count > StackLimit)
            {
                for (int i = StackLimit; i < Count; i++)
                {
                    Remove(this[i]);
                }
            }
        }

    }
}
