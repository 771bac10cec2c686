/*
 * Equality by object identity, with hashes from RuntimeHelpers.GetHashCode, so nodes and
 * collections that override Equals or GetHashCode stay distinct as dictionary and set keys. One
 * shared Instance serves all three key types the grid uses. The interface overloads cast to object
 * so that reference comparison is used even if an operator overload is declared.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PETheme.Controls
{
    internal class ReferenceComparer : IEqualityComparer<object>, IEqualityComparer<INotifyCollectionChanged>, IEqualityComparer<INotifyPropertyChanged>
    {
        public static readonly ReferenceComparer Instance = new ReferenceComparer();

        /// <summary>
        /// The new modifier hides the static object.Equals(object, object). This member implements
        /// the interface method instead.
        /// </summary>
        public new bool Equals(object x, object y)
        {
            return x == y;
        }

        public int GetHashCode(object obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }

        public bool Equals(INotifyCollectionChanged x, INotifyCollectionChanged y)
        {
            return (object)x == (object)y;
        }

        public int GetHashCode(INotifyCollectionChanged obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }

        public bool Equals(INotifyPropertyChanged x, INotifyPropertyChanged y)
        {
            return (object)x == (object)y;
        }

        public int GetHashCode(INotifyPropertyChanged obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
