/*
 * Refreshes the local dictionary files chosen in the UI, either by posting a JSON request to the
 * configured server or by unpacking a zip stored in a database table. UpdateSelectedAsync walks
 * the selected view models in order, hands each download to DownloadDictionaryAsync, and writes
 * the outcome back as status, size and date. Web downloads stream into a ".tmp" file beside the
 * target and replace it through SafeMove only after the copy ends. IsWorking and the shared
 * cancellation token source span the whole run.
 */
using System;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;

using IPO_SO_Shared;

using VeldeLin;

using EdExtensions;
using IPO_SO_Loggers;
using System.Threading.Tasks;

namespace IPO_SO
{
    internal sealed class DictionariesUpdaterTask : BaseSingleTask<DictionariesUpdaterTask>
    {
        public async Task<bool> UpdateSelectedAsync(DictionaryVM[] dics, DictionaryUpdateSource dus, MyOrgStoredSettings moss)
        {
            // IsWorking is raised for the whole loop, and every return below resets it to false.
            IsWorking = true; UpdateCancellationTokenSource();
            Logger.Write("Обновление словарей...");
            AppFolders.RestoreFolders();
            foreach (var dic in dics)
                try
                {
                    var sdic = DictionariesContainer.Current[dic.Kind];
                    var kind = sdic.Kind;
                    dic.Status = DictionaryStatusKind.Updating;

                    Logger.Write($"Скачивание {kind}...");
                    await DownloadDictionaryAsync(moss, kind, sdic.GetPath(), dus);
                    Logger.Write("OK");
                    // A cancelled download swallows its TaskCanceledException, so cancellation is
                    // detected here. The method then returns false and leaves this item in
                    // Updating.
                    if (CancellationTokenSource.IsCancellationRequested) return (IsWorking = false);

                    dic.Status = DictionaryStatusKind.Updated;
                    var fi = new FileInfo(sdic.GetPath());
                    // Converts the size to units of 1024 bytes with the file length increased by
                    // 1000 first. For example, 24 bytes gives 1024/1024 = 1, and 0 bytes gives 0.
                    dic.Size = (fi.Length + 1000L) / 1024L;
                    dic.Updated = DateTime.Now;
                    // Unchecking marks the dictionary as no longer pending download.
                    dic.Checked = false;
                }
                catch (WebException wex)
                {
                    // A network error ends the whole run at once with no prompt, so later
                    // dictionaries are skipped.
                    dic.Status = DictionaryStatusKind.Failed;
                    dic.StatusStr = dic.Status.GetDescription();
                    Logger.Write(wex, "Ошибка при скачивании справочников");
                    EdMessa.ShowError($"Ошибка при скачивании справочника {dic.Name}: " + wex.GetRootMessage(), "Ошибка");
                    return (IsWorking = false);
                }
                catch (Exception ex)
                {
                    dic.Status = DictionaryStatusKind.Failed;
                    dic.StatusStr = dic.Status.GetDescription();
                    Logger.Write(ex, "Ошибка при скачивании справочников");
                    // For any other error the user decides. Answering no returns false, and
                    // answering yes moves on to the next dictionary.
                    if (!EdMessa.IsAgree($"Ошибка при скачивании справочника {dic.Name}: " + ex.GetRootMessage()
                        + "\r\nПродолжить?", "Запрос", MessageBoxIcon.Question)) return (IsWorking = false);
                }
            IsWorking = false;
            return true;
        }

        async Task DownloadDictionaryAsync(MyOrgStoredSettings ss, DictionaryKind dictionaryKind,
            string endFile, DictionaryUpdateSource dus)
        {
            string tempFile = endFile + ".tmp";
            // A leftover temp file must be removed because FileMode.CreateNew below throws if the
            // file exists.
            SafeDelete(tempFile);

            if (dus == DictionaryUpdateSource._0_SoSite)
            {
                var request = CreateRequest(ss, dictionaryKind);
                try
                {
                    using (WebResponse wrs = await request.GetResponseAsync())
                    {
                        HttpWebResponse wr = (HttpWebResponse)wrs;

                        using (Stream rs = wr.GetResponseStream())
                        {
                            using (var fs = System.IO.File.Open(tempFile, FileMode.CreateNew))
                            {
                                await rs.CopyToAsync(fs, 8192, CancellationTokenSource.Token);
                                await rs.FlushAsync(CancellationTokenSource.Token);
                            }
                        }
                    }
                    // The target is replaced only after the stream has been fully copied, so a
                    // failed copy leaves the old file in place.
                    SafeMove(tempFile, endFile);
                }
                catch (TaskCanceledException)
                {
                    // A cancelled copy discards the partial temp file and returns normally, and
                    // the caller checks the token afterwards.
                    SafeDelete(tempFile);
                }
            }
            else
            {
                using (var db = DCC.Get())
                {
                    // Takes the first row whose Kind matches. First throws if there is none, and
                    // the caller's general catch handles that.
                    var ddb = db.Table_Dictionaries_SO.First(x => (int)x.Kind == (int)dictionaryKind);
                    // A fresh name in the temp folder; only the ".zip" copy is created and removed.
                    string tempZipFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
                    File.WriteAllBytes(tempZipFile, ddb.ZipContent);
                    string folderToExtract = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                    Directory.CreateDirectory(folderToExtract);
                    using (var archive = ZipFile.Open(tempZipFile, System.IO.Compression.ZipArchiveMode.Read))
                        archive.ExtractToDirectory(folderToExtract);
                    // Only the first extracted file becomes the dictionary. The temporary zip and
                    // folder are removed afterwards.
                    SafeMove(Directory.GetFiles(folderToExtract)[0], endFile);
                    File.Delete(tempZipFile);
                    Directory.Delete(folderToExtract, true);
                }

            }
        }

        static WebRequest CreateRequest(MyOrgStoredSettings ss, DictionaryKind dictionaryKind)
        {
            // The request body is JSON built from the organisation key and the client ID.
            string json = ParamGenerator.GenerateForDictionariesStr(ss.SO_KEY, SoCore.ClientID);

            
            // GetWebApi supplies both the URL suffix and the HTTP method for this dictionary kind.
            dictionaryKind.GetWebApi(out string prefUrl, out string methodUrl);
           
            string url = ss.SO_URL + "/" + prefUrl;
            WebRequest webRequest = WebRequest.Create(url);
            webRequest.ContentType = "application/json";
            webRequest.Method = methodUrl;
            Type type = webRequest.GetType();
            // Reads the request's non-public CurrentMethod object and clears its
            // ContentBodyNotAllowed field. A body can then be written whatever method GetWebApi
            // returned.
            object currentMethod = type.GetProperty("CurrentMethod",
                    System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Instance).GetValue(webRequest);
            Type methodType = currentMethod.GetType();//у method есть свойства, например ContentBodyNotAllowed = false

            methodType.GetField("ContentBodyNotAllowed",
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance).SetValue(currentMethod, false);

            // The body is written and the stream closed here, so the request is fully sent before
            // the caller awaits the response.
            using (var streamWriter = new StreamWriter(webRequest.GetRequestStream()))
            {
                streamWriter.Write(json);
            }
            return webRequest;
        }

        /// <summary>
        /// Deletes only when the file exists, so a missing path is not an error.
        /// </summary>
        void SafeDelete(string fname)
        {
            if (System.IO.File.Exists(fname)) System.IO.File.Delete(fname);
        }
        /// <summary>
        /// Clears the destination first because File.Move throws when the target already exists.
        /// </summary>
        void SafeMove(string f1, string f2)
        {
            SafeDelete(f2);
            System.IO.File.Move(f1, f2);
            //Рекомендуется делать перед записью, то есть если вы делаете Move(newfile, oldfile), то вам
            //нужно убедиться, что oldfile удален перед вызовом. В противном случае возникает исключение. 
            SafeDelete(f1);
        }
    }
}
