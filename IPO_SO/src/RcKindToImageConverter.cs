/*
 * Converts an EdDelo.RcType, or an int cast to it, into an image path for bindings. Входящий,
 * Письмо and Исходящий each have their own icon, and any other value or input type gives null.
 */
using EdWpfPack;
using System;
using System.Globalization;

namespace IPO_SO
{
    internal sealed class RcKindToImageConverter : EdBaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any int is cast unchecked, so numbers outside the named members reach the default
            // case and return null.
            if (value is int v)
                return SetImage((EdDelo.RcType)v);
            else if (value is EdDelo.RcType rcKind)
                return SetImage(rcKind);

            return null;
        }

        object SetImage(EdDelo.RcType rcKind)
        {
            switch (rcKind)
            {
                case EdDelo.RcType.Входящий:
                    return "/Images/RcKind/RcIn.png";
                case EdDelo.RcType.Письмо:
                    return "/Images/RcKind/RcLet.png";
                case EdDelo.RcType.Исходящий:
                    return "/Images/RcKind/RcOut.png";
                default:
                    return null;
            }
        }
    }
}
