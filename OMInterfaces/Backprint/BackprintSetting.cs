/*
 * Holds one named backprint configuration: two lines, each with an enable flag, a byte value and
 * two text parts, plus custom text and a date format, all as virtual auto-properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace OMInterfaces.Backprint
{
    public class BackprintSetting
    {
        /// <summary>
        /// Nullable, so an instance can exist without an identifier.
        /// </summary>
        public virtual Guid? Id { get; set; }

        public virtual string Name { get; set; }

        public virtual bool Line1Enabled { get; set; }

        public virtual byte Line1Value { get; set; }

        public virtual bool Line2Enabled { get; set; }

        public virtual byte Line2Value { get; set; }

        public virtual string Line1AString { get; set; }

        public virtual string Line1BString { get; set; }

        public virtual string Line2AString { get; set; }

        public virtual string Line2BString { get; set; }

        public virtual string CustomText { get; set; }


        public virtual string DateFormat { get; set; }

    }
}
