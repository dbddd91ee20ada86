using System;

namespace EdCloud
{
    internal static class FtpUrls
    {
        /// <summary>
        /// Base address with port 2112 and no trailing slash. Paths appended to it start with '/'.
        /// The environment variable EDCLOUD_FTP_URL replaces it (e.g. ftp://127.0.0.1:2121 in tests).
        /// </summary>
        public static string _main_url => Environment.GetEnvironmentVariable("EDCLOUD_FTP_URL") ?? "ftp://updates.example:2112";
    }    
}
