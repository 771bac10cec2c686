using System;
using System.Collections.Generic;

namespace PECore
{
    public class SubArray<T>
    {
        private ArraySegment<T> segment;

        public int Count
        {
            get { return segment.Count; }
        }

        public T this[int index]
        {
            get
            {
                if (segment.Offset + index > segment.Offset + segment.Count - 1)
                {
                    // Must throw IndexOutOfRangeException or binding will not work.
                    throw new IndexOutOfRangeException("index");
                }
                return segment.Array[segment.Offset + index];
            }
        }

        /// <summary>
        /// Subarray constructor takes the original array, an offset, and the length of the subarray.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public SubArray(T[] array, int offset, int count)
        {
            if (array == null) throw new ArgumentNullException(nameof(array));

            if (offset > array.Length - 1)
                throw new IndexOutOfRangeException();
            if (offset + count > array.Length)
                // Must throw IndexOutOfRangeException or binding will not work.
                throw new IndexOutOfRangeException();
            segment = new ArraySegment<T>(array, offset, count);
        }

        public T[] ToArray()
        {
            var result = new T[segment.Count];
            Array.Copy(segment.Array, segment.Offset, result, 0, segment.Count);
            return result;
        }

        // Straightforward IEnumerator implementation.
        public IEnumerator<T> GetEnumerator()
        {
            for (int i = segment.Offset; i < segment.Offset + segment.Count; i++)
                yield return segment.Array[i];
        }
    }
}
