/*
 * Small extension helpers that read attributes off enum members, falling back to the member name.
 * They also convert enums and dates, and log an exception tagged with the calling method.
 */
using Serilog;
using Serilog.Core;
using System;
using System.Diagnostics;

namespace VELTADEX.UTL
{
    public static class SharedExtensions
    {
        public static T GetAttributeOfType<T>(this Enum enumVal) where T : System.Attribute
        {
            // Finds the member by the enum's ToString name. An undefined value or a flag
            // combination has no such member, so the indexer throws.
            var attributes = enumVal.GetType().GetMember(enumVal.ToString())[0].GetCustomAttributes(typeof(T), false);

            if (attributes.Length == 0)
            {
                return default(T);
            }

            return (T)attributes[0];
        }

        public static string GetDescription(this Enum value)
        {
            var attr = GetAttributeOfType<DescriptionAttribute>(value);
            return attr == null ? value.ToString() : attr.Description;
        }

        public static string GetDatabaseValue(this Enum value)
        {
            var attr = GetAttributeOfType<DatabaseValueAttribute>(value);
            return attr == null ? value.ToString() : attr.DatabaseValue;
        }

        /// <summary>
        /// Converts the underlying numeric value to a char, so an underlying value of 65 gives "A".
        /// </summary>
        public static string AsString(this Enum value) => Convert.ToChar(value).ToString();

        /// <summary>
        /// Any time on a day maps to 23:59:59 of that same day.
        /// </summary>
        public static DateTime ToDayEnd(this DateTime date) => date.Date.AddSeconds(86400 - 1);

        [MessageTemplateFormatMethod("messageTemplate")]
        public static void Error(this ILogger logger, Exception ex)
        {
            try
            {
                logger = logger ?? Log.Logger;

                // Frame 1 is the method that called Error, and its class and method names go into
                // the log entry. A null logger falls back to Log.Logger, and any failure while
                // logging is swallowed.
                var frame = new StackFrame(1);
                var className = frame.GetMethod().ReflectedType.FullName;
                var methodName = frame.GetMethod().Name;
                logger.Error(ex, "Exception in {Class}.{Method}", className, methodName);
            }
            catch
            {

            }
        }
    }
}
