/*
 * Base for key-and-name records. Two instances are equal when they have the same runtime type and
 * equal IDs, and a class-level DescriptionsAttribute supplies singular and plural labels.
 */
using System;
using System.Collections.Generic;

namespace VELTADEX.UTL
{
    [Serializable]
    public class VELTADEXKey<T>
    {

        public T ID { get; set; }

        public virtual string Nome { get; set; }

        public string Tag { get; set; }

        public override string ToString() => Nome;

        /// <summary>
        /// Hashes the type name plus the ID text, and a null ID throws NullReferenceException here.
        /// </summary>
        public override int GetHashCode() => (this.GetType().ToString() + "_" + ID.ToString()).GetHashCode();

        public override bool Equals(Object obj)
        {
            if (obj == null || obj.GetType() != this.GetType())
                return false;
            return EqualityComparer<T>.Default.Equals(this.ID, (obj as VELTADEXKey<T>).ID);
        }

        #region Attribute Managment

        protected T1 GetAttributeOfType<T1>() where T1 : Attribute
        {
            // Reads attributes declared on the runtime subclass itself, not inherited ones. A
            // missing DescriptionsAttribute makes both description methods return an empty string.
            var attrs = this.GetType().GetCustomAttributes(typeof(T1), false);
            if (attrs.Length == 0)
            {
                return default(T1);
            }

            return (T1)attrs[0];
        }

        public string GetDescription()
        {
            DescriptionsAttribute attr = this.GetAttributeOfType<DescriptionsAttribute>();
            return (attr == null ? string.Empty : attr.Single);
        }

        public string GetListDescription()
        {
            DescriptionsAttribute attr = this.GetAttributeOfType<DescriptionsAttribute>();
            return (attr == null ? string.Empty : attr.Plural);
        }

        #endregion
    }
}
