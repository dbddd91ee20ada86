/*
 * Reads appeal attachment records, each call through its own short-lived context from DCC. One
 * method loads attachment rows, with their parent appeal, for a set of appeal ids. The other
 * writes one attachment's stored bytes to a fresh temporary folder and returns the path for
 * viewing. Both disable proxies and lazy loading, so only navigations named in Include are filled
 * once the context is disposed.
 */
using System.Data.Entity;
using System.Linq;
using IPO_SO_Persistent;
using System;
using System.Threading.Tasks;
using System.IO;
using EdExtensions;
using IPO_SO_Shared;

namespace IPO_SO
{
    static class AppealsFilesRepo
    {
        public static async Task<DB_AppealFile[]> GetFilesByIdAsync(int[] ids)
        {
            using (var db = DCC.Get())
            {
                db.DisableProxiesAndLazyLoading();
                // The filter is on the related appeal's Id, not the file's own Id: ids {5, 7}
                // yield every file of appeals 5 and 7, and an empty array yields an empty result.
                return await db.Table_Appeals_Files.Where(x => ids.Contains(x.IN_APPEAL.Id)).Include("IN_APPEAL").ToArrayAsync();
            }
        }
        /// <summary>
        /// Returns null when no row has this id or it has no data record, and throws when the data
        /// record exists but its content is null.
        /// </summary>
        public static string Unload(int id)
        {
            string path = null;
            using (var db = DCC.Get())
            {
                db.DisableProxiesAndLazyLoading();
                var appealFile = db.Table_Appeals_Files.Include("FILE_DATA").FirstOrDefault(x => x.Id == id);
                if (appealFile != null && appealFile.FILE_DATA != null)
                {
                    // A new Guid-named subfolder per call keeps two files with the same name from
                    // overwriting each other.
                    var tempFolder = Path.Combine(AppFolders.PathToTemp, System.Guid.NewGuid().ToString());
                    Directory.CreateDirectory(tempFolder);
                    var normalized = appealFile.NAME.ReplaceInvalidFileNameChars("_");
                    // No dot is added here, so the extension text is appended exactly as stored.
                    path = Path.Combine(tempFolder, normalized + appealFile.EXTENSION);
                    if (appealFile.FILE_DATA.FILE_CONTENT == null)
                        throw new Exception("Невозможно открыть файл на просмотр, так как содержимое файла отсутствует в БД ИПО_СО.\r\nВозможные причины:\r\n- очистка БД ИПО_СО;\r\n- в пункте меню «Параметры организации» включен параметр «Удалять содержимое файлов в БД ИПО_СО после успешной регистрации РК».");
                    File.WriteAllBytes(path, appealFile.FILE_DATA.FILE_CONTENT);
                }
            }
            return path;
        }
    }
}
