namespace EdCloud
{
    internal static class FtpUrls
    {
        /// <summary>
        /// Base address with port 2112 and no trailing slash. Paths appended to it start with '/'.
        /// </summary>
        public const string _main_url = "ftp://updates.example:2112";
    }    
}
