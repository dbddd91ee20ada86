/*
 * Immutable holder pairing a license key and data string with an ExcellLicFile, constructible only
 * within this assembly.
 */
using IPO_SO_Picks;

namespace IPO_SO
{
    public sealed class AppLicense
    {
        internal AppLicense(string key, string data, ExcellLicFile pelf)
        {
            Key = key;
            Data = data;
            Pelf = pelf;
        }

        public string Key { get; }
        public string Data { get; }
        public ExcellLicFile Pelf { get; }
    }
}
