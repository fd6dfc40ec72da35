/*
 * Converts the AuthenticatedUser enum to and from text for component-model type conversion.
 * WebServer and ClaimsUpn are written as their own names. When reading, the words "True",
 * "Windows" and "Claims" are also accepted, in any letter case.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using GleamTech.Security;

internal sealed class AuthenticatedUserConverter : EnumConverter
{
    public AuthenticatedUserConverter(Type type) : base(type)
    {
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, 
        Type destinationType)
    {
        if (destinationType == typeof(string) && value != null)
        {
            switch ((AuthenticatedUser) value)
            {
            case AuthenticatedUser.WebServer:
                return "WebServer";
            case AuthenticatedUser.ClaimsUpn:
                return "ClaimsUpn";
            }
        }

        // Null values, non-string targets and other enum values all use the base EnumConverter.
        return base.ConvertTo(context, culture, value, destinationType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is string stringValue)
        {
            switch (stringValue)
            {
                // "True" and "Windows" both select WebServer, so a boolean-style setting still
                // converts. Any other string, including an exact enum name, falls through to the
                // base converter.
                case var s when s.Equals("True", StringComparison.OrdinalIgnoreCase) ||
                                s.Equals("Windows", StringComparison.OrdinalIgnoreCase):
                    return AuthenticatedUser.WebServer;
                case var s when s.Equals("Claims", StringComparison.OrdinalIgnoreCase):
                    return AuthenticatedUser.ClaimsUpn;
                default:
                    break;
            }
        }
        
        return base.ConvertFrom(context, culture, value);
    }
}
