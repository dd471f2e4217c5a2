/*
 * Reads the description attribute on a key's runtime type and returns its singular or plural text,
 * or an empty string when none is applied.
 */
using System;

namespace VELTADEX.UTL
{
    public static class VELTADEXKeyExtensions
    {
        public static string GetDescription<T>(this VELTADEXKey<T> key)
        {
            var descriptions = GetAttributeOfType<T, DescriptionsAttribute>(key);
            if (descriptions == null) return String.Empty;
            return descriptions.Single;
        }

        public static string GetListDescription<T>(this VELTADEXKey<T> key)
        {
            var descriptions = GetAttributeOfType<T, DescriptionsAttribute>(key);
            if (descriptions == null) return String.Empty;
            return descriptions.Plural;
        }

        private static T1 GetAttributeOfType<T, T1>(VELTADEXKey<T> key) where T1 : System.Attribute
        {
            // The lookup uses the key's actual class, not T, and skips inherited attributes, so
            // each subclass must carry its own.
            var attributes = key.GetType().GetCustomAttributes(typeof(T1), false);
            if (attributes.Length == 0) return default(T1);
            // When several match, only the first is used.
            return (T1)attributes[0];
        }
    }
}
