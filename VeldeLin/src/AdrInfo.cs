/*
 * Plain pair of a city and an address, filled through an internal constructor.
 */
using Newtonsoft.Json;

namespace VeldeLin
{
    public struct AdrInfo
    {
        public string City;
        public string Address;

        internal AdrInfo(string city, string address)
        {
            City = city;
            Address = address;
        }
    }
}
