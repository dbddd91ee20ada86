/*
 * Uploads a local file to the application's FTP error folder under a name prefixed with the
 * current local time, taken to the second.
 */
using System.Threading.Tasks;

namespace EdCloud
{
    public static class LogUploader
    {
        public const string ftp_dat_template = "HH_mm_ss_dd_MM_yyyy";


        public static async Task UploadAsync(AppOnFtp aof, string filePathToUpload, string remoteFileNameWithoutExt, string ext)
        {
            using (var wc = Clients.WebClientHelperV2.GetNew())
            {
                var uploadFolder = aof.GetUploadFolder();
                // The name is the time stamp, an underscore, the given name, a dot and the
                // extension, so two uploads of the same name within one second get the same
                // target.
                var targetUrl = FtpUrls._main_url +
                                     uploadFolder + "/" +
                                     System.DateTime.Now.ToString(ftp_dat_template) + "_" +
                                     remoteFileNameWithoutExt + "." +
                                     ext;
                await wc.UploadFileTaskAsync(targetUrl, filePathToUpload);
            }
        }
    }
}
