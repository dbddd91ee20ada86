/*
 * Maps a boolean lock flag to an image path for bindings: true gives the error circle, false the
 * tick, and non-bool values give null.
 */
using EdWpfPack;
using System;
using System.Globalization;

namespace IPO_SO
{
    internal sealed class LockFlagToImageConverter : EdBaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool v)
                return v ? "/Images/ErrorCircle16.png" : "/Images/Tick16.png";

            return null;
        }
    }
}
