/*
 * Opens a file with the program associated with its extension. Each entry point passes a delegate
 * that unloads the file to disk and returns its path, and View awaits that delegate, starts the
 * path, and logs and shows any failure.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Shared;

namespace IPO_SO
{
    /// <summary>
    /// Открытие файла программой, связанной с его расширением: из БД ИПО_СО или из РК СЭД.
    /// </summary>
    static class FileViewer
    {
        /// <summary>
        /// Unload runs inside the delegate, so its exceptions are raised within View's try block
        /// and shown like those of the async branch.
        /// </summary>
        public static void ViewFileFromIpo(int fileId) => View(() => Task.FromResult(AppealsFilesRepo.Unload(fileId)));

        public static Task ViewFileFromSedAsync(int rcIsn, int fileIsn) => View(() => Hatiko.CurrentProvider.UnloadFileAsync(rcIsn, fileIsn, AppFolders.PathToTemp));

        static async Task View(Func<Task<string>> unload)
        {
            try
            {
                var path = await unload();
                if (path != null) Process.Start(path);
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(FileViewer));
                ex.ShowError("Просмотр файла");
            }
        }
    }
}
