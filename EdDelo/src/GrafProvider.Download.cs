/*
 * Fetches metadata for one attached file by id and, when downloading is enabled, takes the
 * identifier the service returns and starts loading the content. While that runs, it resolves the
 * destination folder. It shares provider state with the rest of the partial class: the navigation
 * path buffer, the target folder, and the downloaded name and content. Each outcome is reported as
 * a Msgs status string.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using EdDelo.HttpModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EdDelo
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        /// <summary>
        /// rcIsn appears only in the info message; fileIsn is replaced by the service's returned id
        /// before the content request.
        /// </summary>
        async Task<string> DownloadFile(int rcIsn, int fileIsn, string targetFolder, bool addGuidFolder)
        {
            await GetClient();
            // Cleared first, so a failed call does not leave the previous file's name behind.
            this.DownloadedFileName = "";
            dynamic jsonAnswer = null;
            // The tuple holds the body text, the HTTP status and a status string that signals
            // cancellation.
            var (respText, statusHead, st) = await _grClient.GetResponseResult("Файлы/ПолучитьФайл?РКИдФайла=" + fileIsn, nameof(DownloadFile));
            if (statusHead == System.Net.HttpStatusCode.OK)
            {
                jsonAnswer = JsonConvert.DeserializeObject(respText);
                var sber = jsonAnswer.ПолучитьФайлРезультат.СбербанкID;
                // A returned id of -1, or none at all, means there is no file to fetch.
                if (sber == -1 || sber == null)
                {
                    if (st == Msgs.OperationCanceled)
                    {
                        // Cancellation clears the whole navigation path, while other failures
                        // remove only its last character.
                        _deloPathNav.Clear();
                        return Msgs.OperationCanceled;
                    }
                    else
                    {
                        _deloPathNav.Remove(_deloPathNav.Length - 1, 1);
                        Msgs.ShowError("Ошибка связи при получении файла - sber = -1");
                        return Msgs.ErrorOnDownload;
                    }
                }
                else
                {
                    if (_needDownloadFile)
                    {
                        fileIsn = sber;
                        // This is not awaited here, so fetching the content overlaps with
                        // resolving the folder.
                        var contentDownload = API_GraphDocLoadFile(fileIsn);

                        var sRes = await GetTargetFolder(targetFolder, addGuidFolder, new ParamsTargetFolder
                        {
                            fileIsn = fileIsn
                        });
                        if (sRes.result != Msgs.Success)
                        {
                            return sRes.result;
                        }

                        _deloTargets = sRes.targetDownloadFolder;
                        await contentDownload;
                        // If DownloadedContent is null, no name is recorded or shown, but Success
                        // is still returned.
                        if (DownloadedContent != null)
                        {
                            this.DownloadedFileName = jsonAnswer.ПолучитьФайлРезультат.ИмяФайла;
                            Msgs.ShowInfo("Скачано " + this.DownloadedFileName + "\r\nв " + _deloTargets + "\r\nопов " + rcIsn + "\r\n.");
                        }
                    }
                    // When _needDownloadFile is false, only the metadata lookup runs before
                    // Success.
                    return Msgs.Success;
                }
            }
            else
            {
                if (st == Msgs.OperationCanceled)
                {
                    _deloPathNav.Clear();
                    return Msgs.OperationCanceled;
                }
                else
                {
                    _deloPathNav.Remove(_deloPathNav.Length - 1, 1);
                    return Msgs.ErrorOnDownload;
                }
            }
        }
    }
}
