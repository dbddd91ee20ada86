/*
 * Maps an AppealSenderCategoryKind to an icon path for bindings. Гражданин, Организация and
 * ГруппаЛиц each get their own image, while any other category or input type gives null.
 */
using EdWpfPack;
using IPO_SO_Shared;
using System;
using System.Globalization;

namespace IPO_SO
{
    internal sealed class SenderCategoryToImage32Converter : EdBaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is AppealSenderCategoryKind v)
            {
                switch (v)
                {
                    case AppealSenderCategoryKind.Гражданин:
                        return "/Images/SK_Homer32.png";
                    case AppealSenderCategoryKind.Организация:
                        return "/Images/SK_Firma32.png";
                    case AppealSenderCategoryKind.ГруппаЛиц:
                        return "/Images/SK_Banda32.png";
                }
            }

            return null;
        }
    }
}
