// Stand-in for the maker's TigerApp.Utility library (not available): equality given by a function.
using System;
using System.Collections.Generic;

namespace TigerApp.Utility.Comparer
{
    public class LambdaComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;

        public LambdaComparer(Func<T, T, bool> equals)
        {
            _equals = equals;
        }

        public bool Equals(T x, T y)
        {
            return _equals(x, y);
        }

        /// <summary>
        /// The same hash for all, so that Equals alone decides.
        /// </summary>
        public int GetHashCode(T obj)
        {
            return 0;
        }
    }
}
