/*
 * Defines three metadata attributes read back through reflection. DescriptionAttribute and
 * DatabaseValueAttribute mark fields, and SharedExtensions reads them off enum members with a
 * fallback to the member name. DescriptionsAttribute gives a class the singular and plural labels
 * that VELTADEXKey returns, and each attribute may appear at most once per target.
 */
using System;

namespace VELTADEX.UTL
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class DescriptionAttribute : Attribute
    {
        public string Description { get; set; }
        public DescriptionAttribute(string description) => this.Description = description;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class DescriptionsAttribute : Attribute
    {
        public string Single { get; set; }
        public string Plural { get; set; }
        public DescriptionsAttribute(string single, string plural)
        {
            this.Single = single;
            this.Plural = plural;
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class DatabaseValueAttribute : Attribute
    {
        public string DatabaseValue { get; set; }
        public DatabaseValueAttribute(string value) => this.DatabaseValue = value;
    }

}
