/*
 * Lets TypeDescriptor-based code turn a string into an instance of the type given to the
 * constructor, by calling that type's constructor that takes one string, and turn an instance back
 * into text with its ToString. Other source and destination types fall through to TypeConverter's
 * default handling.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace GleamTech.ComponentModel
{
    /// <summary>
    /// Converts a type that has a constructor taking a string from and to that string (its
    /// ToString), e.g. for values set as attributes in markup.
    /// </summary>
    public class StringTypeConverter : TypeConverter
    {
        private readonly Type _type;

        public StringTypeConverter(Type type)
        {
            _type = type;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            // Activator.CreateInstance needs a public constructor that accepts the string; without
            // one it throws MissingMethodException.
            if (text != null)
                return Activator.CreateInstance(_type, text);

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // A null value gives null rather than an empty string.
            if (destinationType == typeof(string))
                return value?.ToString();

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
