/*
 * Holds the license file identifier and its file extension.
 */
namespace IPO_SO_Picks
{
    public class PicksConsts
    {
        public const string IPO_SO_LICENSE_FILE_ID = "IPO_SO_LICENSE_FILE";
        public const string IPO_SO_LICENSE_FILE_EXT =  ".ipo_so_lic";
    }
}
