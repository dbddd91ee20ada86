/*
 * Maps a SendProgressKind to one of six numbered progress images for bindings; ОжидаемыйОдобрен
 * and ТрактовкаЕстьОжидаемыйЕщеНет share image _4_.
 */
using EdWpfPack;
using IPO_SO_Shared;
using System;
using System.Globalization;

namespace IPO_SO
{
    internal sealed class SentProgressToImageConverter : EdBaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SendProgressKind v)
            {
                switch (v)
                {
                    case SendProgressKind.Ожидание:
                        return "/Images/SentProgressItems/_0_.png";
                    case SendProgressKind.Одобрен:
                        return "/Images/SentProgressItems/_1_.png";
                    case SendProgressKind.ВПути:
                        return "/Images/SentProgressItems/_2_.png";
                    case SendProgressKind.Ожидаемый:
                        return "/Images/SentProgressItems/_3_.png";
                    case SendProgressKind.ОжидаемыйОдобрен:
                    case SendProgressKind.ТрактовкаЕстьОжидаемыйЕщеНет:
                        return "/Images/SentProgressItems/_4_.png";
                    case SendProgressKind.Доставлен:
                        return "/Images/SentProgressItems/_5_.png";
                }
                // A SendProgressKind with no case above throws here, while input of any other type
                // returns null below.
                throw new Exception();
            }

            return null;
        }
    }
}
