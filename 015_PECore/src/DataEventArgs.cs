/*
 * Immutable event arguments that carry a single value of any type, set once in the constructor and
 * read through Value.
 */
using System;

namespace PECore
{
    /// <summary>
    /// Generic parameters for passing data in <see cref="EventHandler{TEventArgs}"/> events.
    /// </summary>
    /// <typeparam name="TData">Type of the data.</typeparam>
    public class DataEventArgs<TData> : EventArgs
    {
        private readonly TData _value;

        /// <summary>
        /// Creates a new instance of <see cref="DataEventArgs{TData}"/>.
        /// </summary>
        /// <param name="value">Data value.</param>
        public DataEventArgs(TData value)
        {
            _value = value;
        }

        /// <summary>
        /// Holds the data value.
        /// </summary>
        public TData Value { get { return _value; } }
    }
}
