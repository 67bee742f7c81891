using System;
using System.Collections.Generic;

namespace DataGenerator.Common.Helper
{
    /// <summary>
    /// Compares objects by the value the expression selects
    /// </summary>
    public class GenericCompare<T> : IEqualityComparer<T>
    {
        private readonly Func<T, object> _expr;

        public GenericCompare(Func<T, object> expr)
        {
            _expr = expr;
        }

        public bool Equals(T x, T y)
        {
            return object.Equals(_expr(x), _expr(y));
        }

        public int GetHashCode(T obj)
        {
            // A null selected value hashes to 0, which agrees with Equals treating two nulls as
            // equal.
            return _expr(obj)?.GetHashCode() ?? 0;
        }
    }
}
