/*
 * Maps each application value to a fixed FTP path for fetching updates and another for uploading
 * error logs; each path begins with '/' and is appended to the base URL.
 */
using System;

namespace EdCloud
{
    internal static class AppOnFtpExtensions
    {
        public static string GetUpdateFolder(this AppOnFtp value)
        {
            switch (value) {
                case AppOnFtp._0_SMDO: return "/updates/smdo_update";
                case AppOnFtp._1_VAIS: return "/updates/ais_update";
                case AppOnFtp._2_SOBR:  return "/updates/so_update";
                // A value outside the three members, such as a cast integer, throws.
                default: throw new NotImplementedException();
            }
        }


        public static string GetUploadFolder(this AppOnFtp value)
        {
            switch (value) {
                case AppOnFtp._0_SMDO:  return "/uploads/smdo_errors";
                case AppOnFtp._1_VAIS:  return "/uploads/ais_errors";
                case AppOnFtp._2_SOBR:  return "/uploads/so_errors";
                default: throw new NotImplementedException();
            }
        }
    }
}
