/*
 * Base for class-based enumerations. Subclasses expose their instances as public static fields,
 * and the protected helpers find them by reflection to look one up by integer value or by
 * case-insensitive name. Identity is the pair of runtime type and Value, which drives Equals, the
 * hash, ordering and the comparison operators. Name supplies the text form and the implicit string
 * conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VELTADEX.UTL
{
    public abstract class Enumeration : IComparable
    {
        protected Enumeration() { }
        protected Enumeration(int value, string name)
        {
            Value = value;
            Name = name;
        }

        public int Value { get; }
        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }

        protected static IEnumerable<T> GetAll<T>() where T : Enumeration
        {
            // Reads every public static field declared directly on T and excludes inherited ones.
            // Each such field must hold a T, or Cast throws InvalidCastException once the sequence
            // is enumerated.
            return typeof(T)
                .GetFields(
                    BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Static
                )
                .Select(f => f.GetValue(null))
                .Cast<T>();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Enumeration otherValue))
            {
                return false;
            }

            // Instances of different subclasses never compare equal, even with the same Value,
            // though they share a hash code.
            var typeMatches = GetType().Equals(obj.GetType());
            var valueMatches = Value.Equals(otherValue.Value);

            return typeMatches && valueMatches;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        protected static T FromValue<T>(int value) where T : Enumeration
        {
            return Parse<T, int>(value, "value", item => item.Value == value);
        }

        protected static T FromValue<T>(long value) where T : Enumeration
        {
            return Parse<T, long>(value, "value", item => item.Value == value);
        }

        protected static T FromDisplayName<T>(string displayName) where T : Enumeration
        {
            return Parse<T, string>(displayName, "display name", item => string.Equals(item.Name, displayName, StringComparison.InvariantCultureIgnoreCase));
        }

        private static T Parse<T, K>(K value, string description, Func<T, bool> predicate) where T : Enumeration
        {
            // Returns the first match in declaration order. No match throws ApplicationException
            // naming the input, for example "'7' is not a valid value in" followed by the type
            // name.
            var result = GetAll<T>().FirstOrDefault(predicate);

            if (result == null)
            {
                throw new ApplicationException($"'{value}' is not a valid {description} in {typeof(T)}");
            }

            return result;
        }

        public int CompareTo(object obj)
        {
            if (!(obj is Enumeration otherValue))
            {
                // Null or a non-Enumeration object sorts before this instance. Otherwise only
                // Value is compared, whatever the subclass.
                return 1;
            }
            return Value.CompareTo(otherValue.Value);
        }

        public static bool operator ==(Enumeration left, Enumeration right)
        {
            if (!(left is null))
            {
                return left.Equals(right);
            }

            return right is null;
        }

        public static bool operator !=(Enumeration left, Enumeration right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Null sorts lowest: null &lt; x holds for any non-null x, null &lt;= anything holds, null
        /// &gt; anything is false, and null &gt;= x holds only when x is also null.
        /// </summary>
        public static bool operator <(Enumeration left, Enumeration right)
        {
            return left is null
                ? right is object
                : left.CompareTo(right) < 0;
        }

        public static bool operator <=(Enumeration left, Enumeration right)
        {
            return left is null || left.CompareTo(right) <= 0;
        }

        public static bool operator >(Enumeration left, Enumeration right)
        {
            return left is object && left.CompareTo(right) > 0;
        }

        public static bool operator >=(Enumeration left, Enumeration right)
        {
            return left is null
                ? right is null
                : left.CompareTo(right) >= 0;
        }

        public static implicit operator int(Enumeration x)
        {
            // A null instance converts to 0, and to string.Empty in the string conversion below.
            return x?.Value ?? 0;
        }

        public static implicit operator string(Enumeration x)
        {
            return x?.Name ?? string.Empty;
        }

        public int ToInt32()
        {
            return Value;
        }
    }

}
