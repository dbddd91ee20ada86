/*
 * Creates a fresh WebClient carrying fixed network credentials; callers own and dispose each
 * instance.
 */
using System.Net;

namespace EdCloud.Clients
{
    internal static class WebClientHelperV2
    {
        public static WebClient GetNew()
            => new WebClient
            {
                Credentials = new NetworkCredential("FTP_USER_PLACEHOLDER", "FTP_PASSWORD_PLACEHOLDER")
            };
    }
}
