/*
 * Registers incoming SO items in the SED: appeals, responses to requests, requests, and appeal
 * withdrawals. Each Register method first reads the stored response bytes for the selected
 * document's user request and deserializes them from UTF-8 JSON. It then registers the item
 * through AppealRegistrator.Instance inside a Checkiner scope for that document, and marks the
 * local record as registered. Failures are logged and shown to the user, and the method returns
 * null. RegisterRevoke builds on RegisterAppealAsync: the user picks an earlier appeal, the
 * current one is registered, and the earlier card then gets a justification Word file, additional
 * values, a link and SO confirmations before the new card opens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using EdDelo;
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using VeldeLin;
using Newtonsoft.Json;

namespace IPO_SO
{
    /// <summary>
    /// All members are static, so the abstract class serves only as a holder for entry points and
    /// is never instantiated.
    /// </summary>
    internal abstract class Registrator
    {
		#region Appeal

		/// <summary>
		/// Returns the added card, or null when the user declines, the source appeal cannot be
		/// loaded, or registration fails or throws. When regAsNew is false, prevObr must be
		/// supplied, because its IdentificationNumber is read for the confirmation prompt.
		/// </summary>
		public static async Task<AddedRc> RegisterAppealAsync(InAppealVM SelectedDoc, bool regAsNew, int? customCitizenIsn, bool addSoAddr, InAppealVM prevObr = null)
        {
            Logger.Write("Регистрация \"" + SelectedDoc.EntityKind.GetDescription() + "\" " + SelectedDoc.IdentificationNumber + "...", "RegisterAppealAsync");
            // Only the withdrawal path (regAsNew false) asks for confirmation, and declining
            // returns null before anything is read or registered.
            if (!regAsNew)
            { if (!EdMessa.IsAgree("В результате отзыва обращение № " + prevObr.IdentificationNumber + " (предыдущее) получит статус в СО 'Отозвано заявителем', обращение № " + SelectedDoc.IdentificationNumber + " (текущее) будет зарегистрировано в СО и получит статус в СО 'Принято к сведению'." + Environment.NewLine + "Продолжить регистрацию текущего обращения?", "Запрос", System.Windows.Forms.MessageBoxIcon.Question))
                {
                    return null;
                }
            }
            SO_Appeal sourceAppeal;
            try
            {
                // A JSON body of "null" deserializes to null, and that case is reported as a
                // missing source request rather than thrown.
                var responseData = await UsersRequestsRepo.GetResponseContentAsync(SelectedDoc.UserRequestId);
                var responseJson = System.Text.Encoding.UTF8.GetString(responseData);
                sourceAppeal = JsonConvert.DeserializeObject<SO_Appeal>(responseJson);
                if (sourceAppeal == null)
                {
                    EdMessa.ShowError("Не найден запрос с исходным обращением.", "Ошибка");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex, "RegisterAppealAsync");
                EdMessa.ShowError(ex, "Ошибка");
                return null;
            }

            AddedRc result = null;
            try
            {
                // Registration runs inside a Checkiner scope for this InAppeal id. An exception
                // from the constructor, from Check or from disposal reaches the outer catch, which
                // returns whatever result already holds. So if disposal throws after a successful
                // registration, the new card is still returned.
                using (Checkiner c = new Checkiner(CheckinTypeKind.Obj, ObjKind.InAppeal, SelectedDoc.Id))
                {
                    c.Check();
                    try
                    {
                        // customCitizenIsn is written onto the deserialized appeal, so the
                        // registrar receives it together with the source data; null passes through
                        // as null.
                        sourceAppeal.CustomCitizenIsn = customCitizenIsn;
                        result = await AppealRegistrator.Instance.RegisterInSedAsync(sourceAppeal, SelectedDoc, true/*выполнить запрос Orgzayav*/, addSoAddr);
                        if (result != null)
                        {
                            // The local record is marked only after the SED returned a card. If
                            // marking throws, the inner catch returns null even though the card
                            // already exists in the SED.
                            await InAppealsRepo.MarkAsRegistered(SelectedDoc.Id);
                            Notificator.ShowNotify(NotificationType.Success, "Обращение " + sourceAppeal.AppealDetails.IdentificationNumber + " успешно обработано в СЭД.");
                        }
                        else
                        {
                            // A null from the registrar is passed back without any message from
                            // this method.
                            return result;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(ex, "RegisterAppealAsync");
                        EdMessa.ShowError(ex, "Ошибка");
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex, "RegisterAppealAsync");
                EdMessa.ShowError(ex, "Ошибка");
            }
            return result;
        }

		#endregion       

        #region OtvetNaZapros
        /// <summary>
        /// Регистрация ответа, пришедшего из СО.
        /// </summary>
        public static async Task<AddedRc> RegisterOtvetAsync(InAppealVM SelectedDoc)
        {
            // Same flow as RegisterAppealAsync, but the payload is an InZoModel and there is no
            // confirmation step or citizen override.
            Logger.Write("Регистрация поступившего ответа на запрос " + SelectedDoc.IdentificationNumber + "...", "RegisterOtvetAsync");
            InZoModel inzo;
            try
            {
                var responseData = await UsersRequestsRepo.GetResponseContentAsync(SelectedDoc.UserRequestId);
                var responseJson = System.Text.Encoding.UTF8.GetString(responseData);
                inzo = JsonConvert.DeserializeObject<InZoModel>(responseJson);
                if (inzo == null)
                {
                    EdMessa.ShowError("Не найден запрос с исходным обращением.", "Ошибка");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex, "RegisterOtvetAsync");
                EdMessa.ShowError(ex, "Ошибка");
                return null;
            }

            AddedRc result = null;
            try
            {
                using (Checkiner c = new Checkiner(CheckinTypeKind.Obj, ObjKind.InAppeal, SelectedDoc.Id))
                {
                    c.Check();
                    try
                    {
                        // Passes true, inzo, SelectedDoc, true, false, whereas RegisterZaprosAsync
                        // passes false, inzo, SelectedDoc, false, true to the same overload. The
                        // two methods differ only in these flags and in their messages.
                        result = await AppealRegistrator.Instance.RegisterInSedAsync(true, inzo, SelectedDoc, true, false);
                        if (result != null)
                        {
                            await InAppealsRepo.MarkAsRegistered(SelectedDoc.Id);
                            // The success message quotes inzo.id from the payload, not the local
                            // document's IdentificationNumber.
                            Notificator.ShowNotify(NotificationType.Success, string.Format("Ответ на запрос {0} успешно обработан в СЭД.", inzo.id));
                        }
                        else
                        {
                            return result;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(ex, "RegisterOtvetAsync");
                        EdMessa.ShowError(ex, "Ошибка");
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex, "RegisterOtvetAsync");
                EdMessa.ShowError(ex, "Ошибка");
            }
            return result;
        }
        #endregion

        #region Zapros
        /// <summary>
        /// Регистрация запроса, пришедшего из СО.
        /// </summary>
        public static async Task<AddedRc> RegisterZaprosAsync(InAppealVM SelectedDoc)
        {
            // Mirrors RegisterOtvetAsync step for step, differing only in the flags it passes to
            // the registrar and in its messages.
            Logger.Write("Регистрация поступившего запроса на обращение " + SelectedDoc.IdentificationNumber + "...", "RegisterZaprosAsync");
            InZoModel inzo;
            try
            {
                var responseData = await UsersRequestsRepo.GetResponseContentAsync(SelectedDoc.UserRequestId);
                var responseJson = System.Text.Encoding.UTF8.GetString(responseData);
                inzo = JsonConvert.DeserializeObject<InZoModel>(responseJson);
                if (inzo == null)
                {
                    EdMessa.ShowError("Не найден запрос с исходным обращением.", "Ошибка");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex, "RegisterZaprosAsync");
                EdMessa.ShowError(ex, "Ошибка");
                return null;
            }

            AddedRc result = null;
            try
            {
                using (Checkiner c = new Checkiner(CheckinTypeKind.Obj, ObjKind.InAppeal, SelectedDoc.Id))
                {
                    c.Check();
                    try
                    {
                        // Uses the same RegisterInSedAsync overload as RegisterOtvetAsync, but
                        // with the opposite boolean flags.
                        result = await AppealRegistrator.Instance.RegisterInSedAsync(false, inzo, SelectedDoc, false, true);
                        if (result != null)
                        {
                            await InAppealsRepo.MarkAsRegistered(SelectedDoc.Id);
                            Notificator.ShowNotify(NotificationType.Success, string.Format("Запрос на обращение {0} успешно обработан в СЭД.", inzo.id));
                        }
                        else
                        {
                            return result;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(ex, "RegisterZaprosAsync");
                        EdMessa.ShowError(ex, "Ошибка");
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex, "RegisterZaprosAsync");
                EdMessa.ShowError(ex, "Ошибка");
            }
            return result;
        }
        #endregion

       

        #region Otzyv
        /// <summary>
        /// Withdrawal flow: select the earlier appeal and check that its card exists, then register
        /// the current appeal. After that, update the earlier card, link the two cards, notify the
        /// SO and open the new card. Only the early checks and the registration abort the flow.
        /// Later failures are logged, counted or shown, and the flow continues.
        /// </summary>
        public static async Task RegisterRevoke(InAppealVM SelectedDoc)
        {
            // Candidates are looked up by the current document id and sender name; an empty array
            // ends the flow with an info message.
            var prevs = await InAppealsRepo.GetForRevokeAsync(SelectedDoc.Id, SelectedDoc.SenderName);
            if (prevs.Length == 0)
            {
                EdMessa.ShowInfo("Обращений данного заявителя для регистрации отзыва не найдено.",
                    "Информация");
                return;
            }

            var w = new RevokeSelectorDialog(prevs);
            // ShowDialog returns a nullable bool, and GetValueOrDefault treats null the same as
            // cancel.
            if (!w.ShowDialog().GetValueOrDefault()) return;

            var prevObr = await InAppealsRepo.GetByIdAsync(w.SelectedItem.Id);
            // Short-circuit evaluation means IsRcExistsAsync is called only when the earlier
            // record has an Isn. A missing Isn or a deleted card both stop the withdrawal before
            // anything is registered.
            var prevObrIsExists = prevObr.Isn != null && await Hatiko.CurrentProvider.IsRcExistsAsync(prevObr.Isn.Value);
            if (!prevObrIsExists)
            {
                EdMessa.ShowStop("РК обращения № " + prevObr.IdentificationNumber + " не найдена в СЭД или была удалена. Выполнить отзыв невозможно", "Стоп");
                return;
            }

            // Counts failed edits to the earlier card. Any non-zero count produces the closing
            // warning that tells the user to complete the withdrawal manually.
            var sedRightsErrsCnt = 0;

            // The id is kept so the record can be reloaded after registration, because the
            // reloaded copy carries the Isn and registration number assigned by the SED.
            var selectedDoc_Id = SelectedDoc.Id;
            // regAsNew false triggers the confirmation prompt, and a null result (declined or
            // failed) leaves the earlier card untouched.
            var addedRc = await RegisterAppealAsync(SelectedDoc, false, null, addSoAddr: true, prevObr);
            if (addedRc == null) return;

            var selectedRegistredObr = await InAppealsRepo.GetByIdAsync(selectedDoc_Id);

            // If the reloaded record has no Isn, every card update below is skipped, but the
            // warning check and the card opening still run.
            if (selectedRegistredObr.Isn != null)
            {
                var provider = Hatiko.CurrentProvider;
                var files = await provider.GetFileListAsync(prevObr.Isn.Value, true);
                // The justification file is added only when no existing file description contains
                // "обоснование" (case-insensitive), so repeating a withdrawal does not attach a
                // second copy.
                if (!files.Any(x => x.Descript.ContainsIgnoreCase("обоснование")))
                {
                    // Example: earlier appeal 17 with SED number 5 gives "Обращение", "№17 (№5 от
                    // <date>)", "отзывается на основании обращения", then "№<current>: <content>
                    // (№<new number> от <new date>)" on separate lines. A null SedRegDat leaves
                    // the date empty.
                    string obosText = "Обращение" + Environment.NewLine + "№" + prevObr.IdentificationNumber +
                    " (№" + prevObr.SedRegNum + " от " + (prevObr.SedRegDat?.ToShortDateString()) +
                    ")" + Environment.NewLine + "отзывается на основании обращения" + Environment.NewLine +
                    "№" + SelectedDoc.IdentificationNumber + ": " + SelectedDoc.Content + " (№" + addedRc.NUM +
                    " от " + addedRc.DAT.ToShortDateString() + ")";

                    try
                    {
                        await AddOtozDocFileAsync(prevObr.Isn.Value, obosText);
                    }
                    catch (Exception ex)
                    {
                        Logger.Write("err 214: " + ex.GetRootMessage(), "RegisterRevoke");
                        sedRightsErrsCnt++;
                    }
                }

                try
                {
                    if (prevObrIsExists)
                    {
                        try
                        {
                            await ArHelper.SetValueAsync(prevObr.Isn.Value, prevObr.SedRegNum, prevObr.SedRegDat, "sooperation", SoOperationKind.PriznatqUtrativIimRazyasneno);
                        }
                        catch (Exception ex)
                        {
                            Logger.Write("Err (231): SetValueAsync: " + ex.GetRootMessage(), "RegisterRevoke");
                            sedRightsErrsCnt++;
                        }

                        DpFlatRc prevObrCard = null;
                        try
                        {
                            // The flat card supplies CardRegDue for the blank SO address. If
                            // fetching it fails, the address step is skipped, and the failure has
                            // already been counted.
                            prevObrCard = await Hatiko.CurrentProvider.GetFlatRcSqlAsync(prevObr.Isn.Value);
                        }
                        catch (Exception ex)
                        {
                            Logger.Write("Err (243): " + ex.GetRootMessage(), "RegisterRevoke");
                            sedRightsErrsCnt++;
                        }

                        if (prevObrCard != null)
                        {
                            try
                            {
                                await SentAddrHelper.AddBlankSoAddrToRcAsync(prevObr.Isn.Value, prevObrCard.CardRegDue);
                            }
                            catch (Exception ex)
                            {
                                Logger.Write("Err (256): " + ex.GetRootMessage(), "RegisterRevoke");
                                sedRightsErrsCnt++;
                            }
                        }
                    }

                    // These two calls are outside the inner handlers, so a failure here goes to
                    // the outer catch and shows an error, but it is not added to sedRightsErrsCnt
                    // and skips the status update on the earlier card if the first call throws.
                    await ArHelper.SetValueAsync(selectedRegistredObr.Isn.Value, selectedRegistredObr.SedRegNum, selectedRegistredObr.SedRegDat, "sooperation", SoOperationKind.ZapisatqOOtzyveObrashheniya_Zayaviteley);
                    // The earlier card is the one withdrawn by the applicant, as the confirmation
                    // told the user.
                    await ArHelper.SetValueAsync(prevObr.Isn.Value, prevObr.SedRegNum, prevObr.SedRegDat, "soappealstatusipo", SoStatusInIpo.OtozvanoZayavitelem);
                }
                catch (Exception ex)
                {
                    EdMessa.ShowError(ex.GetRootMessage(), "Ошибка");
                }

                if (prevObrIsExists)
                {
                    try
                    {
                        // Reading Value on a null LinkForOtoz_Isn throws
                        // InvalidOperationException, which the general catch reports as a link
                        // that was not added.
                        var lnkIsn = OrgSettingsInDB.LinkForOtoz_Isn.Value;
                        await Hatiko.CurrentProvider.StoredProcedures.AddRefLinkAsync(selectedRegistredObr.Isn.Value, prevObr.Isn.Value, lnkIsn);
                    }
                    catch (EosException eosEx)
                    {
                        // An EosException with ErrCode -7 is ignored without a message; any other
                        // code is shown to the user.
                        if (eosEx.ErrCode != -7)
                            EdMessa.ShowError("Связка к предыдущему не добавлена: " + eosEx.GetRootMessage(), "Добавление связки");
                    }
                    catch (Exception ex)
                    {
                        EdMessa.ShowError("Связка к предыдущему не добавлена: " + ex.GetRootMessage(), "Ошибка");
                    }
                }

                try
                {
                    // The stored settings are loaded once and shared by both SO calls; if loading
                    // throws, both calls are skipped.
                    var ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
                    // Confirming to the SO that the earlier appeal was unloaded and taking the
                    // current one into account are best-effort; any exception is swallowed so it
                    // cannot stop the card from opening.
                    await SoCore.ConfirmUnloadAppealsAsync(Trace__Logger.Instance, ss, prevObr.IdentificationNumber);
                    await SoCore.TakeIntoAccountAsync(Trace__Logger.Instance, ss, SelectedDoc.IdentificationNumber);
                }
                catch
                {
                }
            }


            // The warning quotes the earlier appeal's number and registration data, since all
            // counted failures concern that card.
            if (sedRightsErrsCnt > 0)
            {
                var str = "Не удалось выполнить отзыв обращения № " + prevObr.IdentificationNumber +
                          " (" + prevObr.SedRegNum + " от " + (prevObr.SedRegDat?.ToShortDateString()) + "). " +
                          "Возможно у вас недостаточно прав для добавления в РК отзываемого обращения " +
                          "файлов / редактирования доп.реквизитов и(или) связок. Обратитесь к технологу для изменения прав и выполните отзыв обращения вручную.";

                EdMessa.ShowWarning(str, "Внимание");
                Logger.Write(str, "RegisterRevoke");
            }

            // The new card opens even when some withdrawal steps failed, because only a failed
            // registration returns early.
            await RcViewer.ViewAsync(addedRc.Isn);
        }

        /// <summary>
        /// Writes content into a one-paragraph Word document and uploads it to card rcIsn under
        /// WithdrawParam.wfileNameFull. A fresh GUID folder lets that fixed file name be reused
        /// without clashing with leftovers or concurrent calls.
        /// </summary>
        private static async Task AddOtozDocFileAsync(int rcIsn, string content)
        {
            string tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempDir);
            var tempFile = Path.Combine(tempDir, WithdrawParam.wfileNameFull);

            // The package is closed when the using block ends, so the file is complete on disk
            // before the upload reads it.
            using (WordprocessingDocument wordDocument = WordprocessingDocument.Create(tempFile, WordprocessingDocumentType.Document, true))
            {
                MainDocumentPart mainPart = wordDocument.AddMainDocumentPart();
                mainPart.Document = new Document();
                Body body = mainPart.Document.AppendChild(new Body());
                Paragraph para = body.AppendChild(new Paragraph());
                Run run = para.AppendChild(new Run());
                run.AppendChild(new Text(content));
                mainPart.Document.Save();
            }

            // The temp file and folder are removed whether or not the upload succeeds; if
            // UploadFileAsync throws, the exception still reaches the caller.
            try
            {
                await Hatiko.CurrentProvider.StoredProcedures.UploadFileAsync(rcIsn, tempFile, WithdrawParam.wfileNameFull);
            }
            finally
            {
                // Directory.Delete is non-recursive and works only because the single file inside
                // was deleted first. If File.Delete throws, the folder is left behind.
                File.Delete(tempFile);
                Directory.Delete(tempDir);
            }
        }
        #endregion

    }
}
