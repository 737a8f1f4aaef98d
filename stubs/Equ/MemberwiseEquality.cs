// Replacement of the Equ package: memberwise equality by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Equ
{
    /// <summary>
    /// Leaves the marked property out of memberwise equality and hash codes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class MemberwiseEqualityIgnoreAttribute : Attribute
    {
    }

    /// <summary>
    /// Compares two objects by the values of their public instance properties, leaving out those
    /// marked with <see cref="MemberwiseEqualityIgnoreAttribute"/>. Values that are sequences
    /// (other than strings) are compared element by element.
    /// </summary>
    public class MemberwiseEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly PropertyInfo[] properties;

        private MemberwiseEqualityComparer(PropertyInfo[] properties)
        {
            this.properties = properties;
        }

        public static MemberwiseEqualityComparer<T> ByProperties { get; } = new MemberwiseEqualityComparer<T>(
            typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(property => property.CanRead && property.GetIndexParameters().Length == 0 && !property.IsDefined(typeof(MemberwiseEqualityIgnoreAttribute), true))
                .ToArray());

        public bool Equals(T x, T y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return this.properties.All(property => ValuesEqual(property.GetValue(x), property.GetValue(y)));
        }

        public int GetHashCode(T obj)
        {
            if (obj == null)
            {
                return 0;
            }

            return this.properties.Aggregate(17, (hash, property) => unchecked(hash * 31 + ValueHash(property.GetValue(obj))));
        }

        private static bool ValuesEqual(object x, object y)
        {
            if (x is IEnumerable first && y is IEnumerable second && !(x is string))
            {
                return first.Cast<object>().SequenceEqual(second.Cast<object>());
            }

            return Equals(x, y);
        }

        private static int ValueHash(object value)
        {
            if (value is IEnumerable sequence && !(value is string))
            {
                return sequence.Cast<object>().Aggregate(19, (hash, item) => unchecked(hash * 31 + (item?.GetHashCode() ?? 0)));
            }

            return value?.GetHashCode() ?? 0;
        }
    }

    /// <summary>
    /// Base class giving <typeparamref name="TSelf"/> memberwise equality over its public
    /// properties.
    /// </summary>
    public abstract class MemberwiseEquatable<TSelf> : IEquatable<TSelf>
    {
        public bool Equals(TSelf other)
        {
            return MemberwiseEqualityComparer<TSelf>.ByProperties.Equals((TSelf)(object)this, other);
        }

        public override bool Equals(object obj)
        {
            return obj is TSelf other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            return MemberwiseEqualityComparer<TSelf>.ByProperties.GetHashCode((TSelf)(object)this);
        }
    }
}
