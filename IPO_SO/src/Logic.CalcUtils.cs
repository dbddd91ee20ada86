/*
 * Compares two-part version strings. VersionModel parses "major.minor" into integers, and
 * VersionComparer reports whether the target is higher than, lower than or equal to the current
 * version, checking the major part first.
 */
using System;

namespace IPO_SO
{
    /// <summary>
    /// Класс хэлпер с вспомогательными функциями сравнения версий
    /// </summary>
    public static class VersionComparer
    {
        /// <summary>
        /// The major parts decide unless they are equal, and then the minor parts decide. For
        /// example, target 2.5 against current 2.10 gives Ниже, because 5 &lt; 10.
        /// </summary>
        public static VersionCompareResult TargetVersionIs(VersionModel trg, VersionModel cur)
        {
            if (trg.Maj == cur.Maj)
            {
                if (trg.Min == cur.Min) return VersionCompareResult.Равна;
                else if (trg.Min < cur.Min) return VersionCompareResult.Ниже;
                else if (trg.Min > cur.Min) return VersionCompareResult.Выше;
            }
            else
            {
                if (trg.Maj < cur.Maj) return VersionCompareResult.Ниже;
                else if (trg.Maj > cur.Maj) return VersionCompareResult.Выше;
            }

            return VersionCompareResult.Выше; //по умолчанию
        }
    }

    public sealed class VersionModel
    {
        public VersionModel(string versionStr)
        {
            VersionStr = versionStr;

            // Only the first two dot-separated parts are used. A string with no dot, or with
            // non-numeric parts, throws while parsing.
            var arr = versionStr.Split('.');
            Maj = int.Parse(arr[0]);
            Min = int.Parse(arr[1]);
        }

        public string VersionStr { get; }
        public int Maj { get; }
        public int Min { get; }
    }
}
