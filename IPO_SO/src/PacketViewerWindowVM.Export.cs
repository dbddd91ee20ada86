/*
 * Exports the viewed packet to a new folder and then opens that folder. DoExport asks for options,
 * then writes the request and the response as indented JSON. It writes either the texts as
 * originally stored or the displayed texts with file contents and signatures replaced by "...",
 * and optionally the attached files. Incoming appeals take their files from the database rows
 * listed in _filesIds; outgoing ones extract them from the stored request text. All of it relies
 * on the fields and properties InitAsync has filled beforehand.
 */
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace IPO_SO
{
    internal sealed partial class PacketViewerWindowVM
    {
        #region Export

        /// <summary>
        /// Runs from DoExportCommand; nothing is written unless the options dialog is confirmed.
        /// </summary>
        void DoExport()
        {
            /* выгрузить запрос и ответ */
            var dialog = new ExportPacketOptionsDialog();
            if (dialog.ShowDialog() == true)
            {
                // Details plus a new Guid gives every export its own folder, e.g.
                // Вх_<number>_<guid>, so repeated exports of the same packet never overwrite each
                // other.
                string saveFolder = Path.Combine(AppFolders.PathToExport, string.Format("{0}_{1}", Details, Guid.NewGuid()));
                Directory.CreateDirectory(saveFolder);
                string pathForRequest = Path.Combine(saveFolder, "запрос.json");
                string pathForResponse = Path.Combine(saveFolder, "ответ.json");
                /* ------------------------------ */
                if (dialog.extFilesCB.IsChecked == true)
                {
                    string pathForFiles = Path.Combine(saveFolder, "файлы");
                    // Incoming files are only exported when the appeal lists any; outgoing ones
                    // come from the request text, so they are attempted regardless of _filesIds.
                    if (_objKind == ObjKind.InAppeal && _filesIds.Length > 0) ExportResponseContentsInc(pathForFiles);
                    if (_objKind == ObjKind.OutAppeal) ExportResponseContentsOut(pathForFiles);
                }
                // With the original option the stored texts are written; otherwise the displayed
                // texts are written with their data fields erased.
                if (dialog.expOrigCB.IsChecked == true)
                {
                    /* запрос в исходном виде */
                    if (!string.IsNullOrEmpty(sourceRequestFull)) File.WriteAllText(pathForRequest, JToken.Parse(sourceRequestFull).ToString(Formatting.Indented));
                    // Original mode re-indents the full stored text, including file contents and
                    // signatures. A response that is not JSON, shown as raw text, is written as
                    // it was stored.
                    if (!string.IsNullOrEmpty(sourceResponseFull))
                    {
                        string responseText = sourceResponseFull;
                        try
                        {
                            responseText = JToken.Parse(sourceResponseFull).ToString(Formatting.Indented);
                        }
                        catch (JsonReaderException)
                        {
                        }
                        File.WriteAllText(pathForResponse, responseText);
                    }
                }
                else
                {
                    /* запрос без содержимого файлов, которые не прошли дополнительную ЭП */
                    JObject joRequest = null;
                    // RequestContent is the displayed, indented form of the full request, so file
                    // contents are still in it until EraseDataFields runs.
                    if (!string.IsNullOrEmpty(RequestContent)) joRequest = JObject.Parse(RequestContent);
                    /* ------------------------------ */
                    JObject joResponse = null;
                    try
                    {
                        if (!string.IsNullOrEmpty(ResponseContent)) joResponse = JObject.Parse(ResponseContent);
                    }
                    catch (JsonReaderException)
                    {
                        // The response is not JSON and is written as the viewer shows it.
                    }
                    /* ------------------------------ */
                    EraseDataFields(ref joRequest);
                    // Both calls tolerate null: a missing or non-JSON response leaves joResponse
                    // null, and EraseDataFields returns at once.
                    EraseDataFields(ref joResponse);
                    /* ------------------------------ */
                    if (!string.IsNullOrEmpty(RequestContent)) File.WriteAllText(pathForRequest, joRequest.ToString(Formatting.Indented));
                    // Writes joResponse, so the erased fields are applied to the response file.
                    if (!string.IsNullOrEmpty(ResponseContent)) File.WriteAllText(pathForResponse, joResponse?.ToString(Formatting.Indented) ?? ResponseContent);
                }
                /* ------------------------------ */
                Process.Start(saveFolder);
            }
        }

        /// <summary>
        /// Убрать содержимое назначенных полей в JObject
        /// </summary>
        /// <param name="jo">Меняет содержимое</param>
        void EraseDataFields(ref JObject jo)
        {
            // A null object, as when the response was not JSON, is left alone.
            if (jo == null) return;
            try
            {
                string[] fields = new[] { "FileContent", "fileContent", "FileSignature", "filesignature", "ReportSignature", "responseSignature" };
                foreach (var field in fields)
                {
                    // The "$.." prefix is a recursive-descent JSONPath, so a field is found at any
                    // depth, e.g. inside every element of a file array; names match exactly, which
                    // is why several spellings are listed.
                    var tokens = jo.SelectTokens("$.." + field);
                    foreach (var token in tokens)
                    {
                        string content = token.ToString();
                        // Each non-empty value is replaced by the literal "...", so the key stays
                        // visible in the export while its data is dropped; empty values are kept
                        // as they are.
                        if (!string.IsNullOrEmpty(content)) token.Replace("...");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the export still writes whatever replacements were
                // made before the failure.
                Trace__Logger.Instance.Write("Выгрузка пакетов (34): " + ex);
            }
        }

        /// <summary>
        /// Выгрузить содержимое файлов/сообений входящего обращения
        /// </summary>
        void ExportResponseContentsInc(string saveFolder)
        {
            try
            {
                Directory.CreateDirectory(saveFolder);
                using (IpoContext db = DCC.Get())
                {
                    // serial numbers files by their position in _filesIds and advances even when a
                    // row is missing, so ids [7, 9, 12] with 9 absent give names starting 1_ and
                    // 3_; the prefix also keeps files with the same name apart.
                    int serial = 1;
                    foreach (int fid in _filesIds)
                    {
                        DB_AppealFile apf = db.Table_Appeals_Files
                            /* ------------------------------ */
                            .Include(nameof(DB_AppealFile.FILE_DATA))
                            /* ------------------------------ */
                            .Include(nameof(DB_AppealFile.SIGNATURE))
                            /* ------------------------------ */
                            .FirstOrDefault(x => x.Id == fid);
                        if (apf != null)
                        {
                            // NAME and EXTENSION are joined and passed through ToFileName, so a
                            // name containing path separators still lands inside saveFolder.
                            string fileName = ToFileName($"{serial}_{apf.NAME}{apf.EXTENSION}");
                            /* ------------------------------ */
                            if (apf.FILE_DATA != null)
                            {
                                string filePath = Path.Combine(saveFolder, fileName);
                                File.WriteAllBytes(filePath, apf.FILE_DATA.FILE_CONTENT);
                            }
                            /* ------------------------------ */
                            if (apf.SIGNATURE != null)
                            {
                                if (!string.IsNullOrEmpty(apf.SIGNATURE.CONTENT))
                                {
                                    // The signature is stored as base64 text and written as
                                    // decoded bytes next to its file, under the same name plus
                                    // .p7s.
                                    string filePath1 = Path.Combine(saveFolder, fileName + ".p7s");
                                    File.WriteAllBytes(filePath1, Convert.FromBase64String(apf.SIGNATURE.CONTENT));
                                }
                            }
                        }
                        serial++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining files and is then logged and shown; files
                // already written stay in the folder.
                Trace__Logger.Instance.Write(ex);
                EdMessa.ShowError(ex);
            }
        }

        /// <summary>
        /// Имя файла без символов, недопустимых в имени файла (в т.ч. разделителей каталогов)
        /// </summary>
        private static string ToFileName(string name)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            // Each character from Path.GetInvalidFileNameChars becomes '_', e.g. "1_a/b:c.pdf"
            // becomes "1_a_b_c.pdf"; the length is unchanged.
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Выгрузить содержимое файлов/сообений исходящего обращения
        /// </summary>
        void ExportResponseContentsOut(string saveFolder)
        {
            try
            {
                Directory.CreateDirectory(saveFolder);
                // Outgoing files are extracted by JContentExtractor from the full stored request
                // text, sourceRequestFull, into saveFolder.
                JContentExtractor.ExtractTo(sourceRequestFull, saveFolder);
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex);
                EdMessa.ShowError(ex);
            }
        }
        #endregion

    }
}
