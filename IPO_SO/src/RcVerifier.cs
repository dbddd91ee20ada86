/*
 * Checks an outgoing card (OutRcViewModel) before it is sent, adding readable messages to Errors
 * rather than throwing. VerifyAsync stores the card in rcToSend, clears its notification texts,
 * checks the addressees, then branches on SoOperation to run the checks that operation needs. The
 * shared helpers below (file, signature, ID, UNP and control-report checks) read rcToSend and
 * append to the same Errors list, so they only make sense after VerifyAsync has set the card.
 * Along the way it also fills NotifiesTexts from stored texts and sets RedirectTo on addressees,
 * so the card comes back changed as well as checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EdExtensions;
using IPO_SO_Persistent;
using EdCryptoW;
using EdCryptoW.CryptAPI.Avest;
using EdDelo;
using VeldeLin;
using IPO_SO_Shared;


namespace IPO_SO {
    /// <summary>
    /// Owns the error list and the card under check for one verification run; Dispose clears both.
    /// </summary>
    internal sealed class RcVerifier : IDisposable {

        /// <summary>
        /// Collects every message found during VerifyAsync. VerifyAsync does not clear it, so
        /// messages from an earlier call on the same instance remain; after Dispose it is null.
        /// </summary>
        public List<string> Errors {get; private set;}
        /// <summary>
        /// Settings passed on to AppealsDownloader when the remote appeal is fetched for the
        /// execution-report check.
        /// </summary>
        private readonly MyOrgStoredSettings _ss;
        /// <summary>
        /// Built once on first access and then reused. CheckFiles compares extensions against it
        /// with the default, case-sensitive string equality, so ".PDF" does not match ".pdf".
        /// </summary>
        public static string[] AllowExts => _AllowExts ?? (_AllowExts = new[] { ".png", ".pdf", ".jpg", ".jpeg", ".tiff", ".tif", ".doc", ".docx", ".xls", ".xlsx", ".rtf" });
        /// <summary>
        /// The card being verified; set at the start of VerifyAsync and read by every private
        /// check.
        /// </summary>
        private OutRcViewModel rcToSend;

        /// <summary>
        /// Backing store for AllowExts; stays null until AllowExts is first read.
        /// </summary>
        private static string[] _AllowExts;



        #region Main Methods ========================================================================
        /// <summary>
        /// Starts with an empty error list; settings are kept only for the remote appeal lookup.
        /// </summary>
        internal RcVerifier(MyOrgStoredSettings ss) {
            Errors = new List<string>();
            _ss = ss;
        }


        /// <summary>
        /// After this, Errors is null and the instance cannot run another verification.
        /// </summary>
        public void Dispose() {
            Errors.Clear();
            Errors = null;
            rcToSend = null;
        }


        /// <summary>
        /// Adds errors for the given card according to its SoOperation; an operation with no
        /// matching case gets only the addressee check. The method never throws on a failed check,
        /// and callers read Errors afterwards to decide whether sending may go on.
        /// </summary>
        public async Task VerifyAsync(OutRcViewModel outRc) {
            rcToSend = outRc;
            // Cleared first so the texts added later in this run are not mixed with texts left
            // from a previous verification of the same card.
            rcToSend.NotifiesTexts.Clear();

            // Only files marked for sending are checked in most cases; a few checks below look at
            // all of rcToSend.Files instead.
            var filesToSend = rcToSend.Files.Where(x => x.MarkToSend).ToArray();
            // Runs for every operation, before the operation-specific checks.
            Check_Addresse(rcToSend);
            // Each case lists only the rules of its own operation; several cases share the same
            // file and signature helpers.
            switch (rcToSend.SoOperation) {
                // Only the appeal ID number is needed for this operation.
                case SoOperationKind.Предоставить_Разъяснение_Заявителю_по_обращению_ранее_оставленному_без_рассмотрения_по_существу: {
                    CheckRcForIdNumberExistance();
                    break;
                }
                // Requires the ID number and a signed control report when the card is on control.
                // When it is not on control, files are limited: with exactly one marked file its
                // signature is verified, two or more give an error, and none is accepted.
                case SoOperationKind.Оставить_обращение_без_рассмотрения_по_существу: {
                    CheckRcForIdNumberExistance();
                    await CheckIsControlWithTextAsync();
                    // IsControl is compared with 0 and 1 as stored; the control-report check runs
                    // only for 1.
                    if (rcToSend.IsControl == 0) {
                        // Example: one marked file leads to a full signature verification; three
                        // marked files give the "no more than one file" error and no verification.
                        if (filesToSend.Length == 1) {
                            await CheckFileFor011ToSendAsync(filesToSend);
                        } else {
                            if (filesToSend.Length > 1) Errors.Add("Разрешено прикрепить не более одного файла при оставлении обращения без рассмотрения по существу");
                        }
                    }






                    // The original appeal is taken from the last reference link returned for this
                    // card.
                    EdDelo.DpRefLink[] links = await Hatiko.CurrentProvider.GetRefLinksAsync(rcToSend.Isn);
                    var lastLink = links.LastOrDefault();
                    // A missing last link, or a link with no linked card, is reported as a missing
                    // original appeal.
                    if (lastLink?.RcLink == null) {
                        Errors.Add("В связках не найдено первоначальное обращение");
                    } else {
                        // The linked card's note holds the ID in the external system; that ID is
                        // used to look up the stored statuses.
                        var drc = await Hatiko.CurrentProvider.GetFlatRcAsync(lastLink.RcLink.Isn, false);
                        string aplNum = NoteHelper.GetSoIdnFromNote(drc.Note);
                        SoStatusCode ssc;
                        SoStatusInIpo ssii;
                        // Only the second status (ssii) is used below.
                        AppealsStatusesRepo.GetStatuses(aplNum, out ssc, out ssii);
                        // A linked card of kind Исходящие also counts as a missing original
                        // appeal.
                        if (lastLink.RcLink.Kind != RcType.Исходящие) {
                            // Any of these six stored statuses blocks the operation and adds an
                            // error that names the linked document's number and date.
                            if (ssii == SoStatusInIpo.Зарегистрировано ||
                                ssii == SoStatusInIpo.РассматриваетсяВКомпетентныхОрганах ||
                                ssii == SoStatusInIpo.ПереадресованоВДругуюОрганизацию ||
                                ssii == SoStatusInIpo.ДанВОтветПоСуществу ||
                                ssii == SoStatusInIpo.Продлено ||
                                ssii == SoStatusInIpo.Завершено) {

                                Errors.Add("По связанному первоначальному обращению (документ № " + lastLink.RcLink.RegNumber + " от " + lastLink.RcLink.RegDate.ToShortDateString() + ") не завершена регистрация в СО. Необходимо завершить регистрацию обращения, затем повторить отправку требуемой операции");
                            }
                        } else Errors.Add("В связках не найдено первоначальное обращение");
                    }
                    break;
                }
                // The file called Statiko.APL_CONS_FILENAME is left out of the file checks here;
                // its signature is checked separately by CheckIsControlWithAplConsTextAsync.
                case SoOperationKind.Предоставить_Ответ_по_существу_Статус_IV: {
                    var filesToSendForAnswer = filesToSend.Where(x => !x.Filename.EqualsIgnoreCase(Statiko.APL_CONS_FILENAME)).ToArray();

                    CheckRcForIdNumberExistance();
                    // Annotat on the view model and Contents on the freshly loaded card are both
                    // required.
                    if (string.IsNullOrEmpty(rcToSend.Annotat)) Errors.Add("Не заполнено содержание");

                    // Rubrics drive three rules: at least one valid answer-form code, a decision
                    // rubric, and files on the card when the answer form includes code 3.
                    EdDelo.Rubric_CL[] rubrics = await Hatiko.CurrentProvider.GetRubricsAsync(rcToSend.Isn);
                    int[] arf = DataExtractorToSend.GetFormOfAnswerToCheck(rubrics);
                    if (arf.Length == 0) Errors.Add("Рубрика формы ответа не найдена/содержит недопустимое значение");
                    long? csr = DataExtractorToSend.GetCompleteStatusToCheck(rubrics);
                    if (csr == null) Errors.Add("Не найдена рубрика \"Решение по обращению\" в РК");
                    // Counts all files of the card, not only the marked ones.
                    if (arf.Contains(3) && rcToSend.Files.Count == 0) Errors.Add("В РК отсутствуют файлы");

                    // The same three file checks (extension, count and size, signature content)
                    // run on the reduced file list.
                    CheckFiles(filesToSendForAnswer);
                    CheckFilesCountAndSize(filesToSendForAnswer);
                    CheckFilesEdses(filesToSendForAnswer);

                    // The control report is checked only when IsControl is 1; the second file
                    // check runs whenever such a file is present.
                    await CheckIsControlWithTextAsync();
                    await CheckIsControlWithAplConsTextAsync();

                    // Reloads the card from the provider so the stored contents are checked, not
                    // only the view model.
                    DpFlatRc rc = await Hatiko.CurrentProvider.GetFlatRcAsync(rcToSend.Isn, false);
                    if (string.IsNullOrEmpty(rc.Contents)) Errors.Add("В РК отсутствует содержание");


                    // A case number is required for a substantive answer.
                    string caseNum = await DataExtractorToSend.GetCaseNumAsync(rcToSend.Isn);
                    if (string.IsNullOrEmpty(caseNum)) Errors.Add("Отсутствует номер дела");
                    break;
                }
                // Withdrawal needs the ID number, valid files, a signed control report when on
                // control, and a .docx justification among the marked files.
                case SoOperationKind.Отозвать_обращение: {
                    CheckRcForIdNumberExistance();
                    CheckFiles(filesToSend);
                    CheckFilesCountAndSize(filesToSend);
                    CheckFilesEdses(filesToSend);
                    await CheckIsControlWithTextAsync();
                    // A marked file whose name starts with "Обоснование отзыва" (case-insensitive)
                    // and whose extension ends with ".docx" satisfies the rule.
                    bool gotObos = filesToSend.Any(x => x.Filename.StartsWithIgnoreCase("Обоснование отзыва СозданоИПО") && x.FileExtension.EndsWithIgnoreCase(".docx")) ||
                                   filesToSend.Any(x => x.Filename.StartsWithIgnoreCase("Обоснование отзыва") && x.FileExtension.EndsWithIgnoreCase(".docx"));
                    if (!gotObos) Errors.Add("Отсутствует файл-обоснование");
                    break;
                }
                // Both redirect operations share this branch; only the partial one gets the
                // control-marker check below.
                case SoOperationKind.Переадресовать_часть_вопросов_по_обращению:
                case SoOperationKind.Переадресовать_обращение_полностью: {
                    CheckRcForIdNumberExistance();
                    CheckFiles(filesToSend);
                    CheckFilesCountAndSize(filesToSend);
                    CheckFilesEdses(filesToSend);
                    await CheckIsControlWithTextAsync();
                    // Category classifier items are loaded once and matched by Isn for each
                    // addressee below.
                    dynamic[] cats = await Hatiko.CurrentProvider.Vocabularies.GetClassifItemsAsync(VocabularyKind.Category);
                    // Every marked addressee must be an organization. Each one gets a RedirectTo
                    // value: Перенаправить_в_обособленное when its category name is "обособленное
                    // подразделение", otherwise Перенаправить if its UNP is valid, or
                    // Данные_не_введены with an error from CheckUnp.
                    foreach (OutRcAddresse adr in rcToSend.Addresses) {
                        if (!adr.MarkToSend) continue;
                        if (!adr.IsOrg) {
                            Errors.Add("Адресат \"" + adr.Caption + "\" должен быть организацией");
                        } else {
                            // Without a category, the choice rests on the UNP alone.
                            if (adr.DataSource.CategoryIsn != null) {
                                var cat = cats.FirstOrDefault(x => x.Isn == adr.DataSource.CategoryIsn);
                                string catName = Convert.ToString(cat.Name);
                                // The category name is compared case-insensitively.
                                if (catName.EqualsIgnoreCase("обособленное подразделение")) adr.RedirectTo = RedirectToKind.Перенаправить_в_обособленное;
                                else adr.RedirectTo = CheckUnp(adr) ? RedirectToKind.Перенаправить : RedirectToKind.Данные_не_введены;
                            } else adr.RedirectTo = CheckUnp(adr) ? RedirectToKind.Перенаправить : RedirectToKind.Данные_не_введены;
                        }
                    }

                    // The applicant notice text comes from the stored text repository for this
                    // card.
                    string applicantText = OutAppealTextLinkRepo.GetText(rcToSend.Isn, TextKind.UvTextForApplicant);
                    // NotifiesTexts was cleared at the start of this method, so on this path the
                    // Any test finds no entry of this kind and the stored text is added, even when
                    // it is empty.
                    if (!rcToSend.NotifiesTexts.Any(x => x.TK == TextKind.UvTextForApplicant && x.Text != applicantText)) rcToSend.NotifiesTexts.Add(new NotifyTextVM(TextKind.UvTextForApplicant, applicantText));
                    // An empty stored text is both added above and reported here.
                    if (string.IsNullOrEmpty(applicantText)) Errors.Add("Отсутствует текст уведомления для заявителя");

                    // rd holds the resolution note (Item1) and its author; it may be null when no
                    // resolution is found.
                    Tuple<string, string> rd;
                    try {
                        // Any exception here is turned into an error, and the break in the catch
                        // leaves this case, skipping the forwarding-text and signer checks below.
                        rd = await QueriesList.GetResolNoteAndAuthor(rcToSend.Isn);
                        // For a partial redirect of an incoming card or citizen letter, a control
                        // marker is not allowed.
                        if (rcToSend.SoOperation == SoOperationKind.Переадресовать_часть_вопросов_по_обращению) {
                            bool resolRequired = rcToSend.RcKind == RcType.Входящие || rcToSend.RcKind == RcType.Письма_граждан;
                            if (resolRequired) {
                                if (rd != null) {
                                    // The marker is "со: контроль" or "со:контроль", matched
                                    // case-insensitively; it is looked for in the resolution note,
                                    // or in the card's own Note when there is no resolution.
                                    bool isControl = rd.Item1.ContainsIgnoreCase("со: контроль") || rd.Item1.ContainsIgnoreCase("со:контроль");
                                    if (isControl) Errors.Add("Постановка на контроль для операции \"(017) Перенаправить часть вопросов по обращению\" недопустима");
                                } else {
                                    bool isControl = rcToSend.Note.ContainsIgnoreCase("со: контроль") || rcToSend.Note.ContainsIgnoreCase("со:контроль");
                                    if (isControl) Errors.Add("Постановка на контроль для операции \"(017) Перенаправить часть вопросов по обращению\" недопустима");
                                }
                            }
                        }
                    } catch (Exception ex) {
                        Errors.Add(ex.GetRootMessage());
                        break;
                    }

                    // Incoming cards and citizen letters need a resolution with a non-empty note
                    // before the covering letter text is taken.
                    if (rcToSend.RcKind == RcType.Входящие || rcToSend.RcKind == RcType.Письма_граждан) {
                        if (rd == null) {
                            Errors.Add("В РК не найдено поручение для перенаправления");
                        } else {
                            if (string.IsNullOrEmpty(rd.Item1)) {
                                Errors.Add("В РК не найдено поручение для перенаправления");
                            } else {



                                // Same pattern as the applicant text: the stored forwarding text
                                // is added to NotifiesTexts, and an error is added if it is empty.
                                string trText = OutAppealTextLinkRepo.GetText(rcToSend.Isn, TextKind.TransferText);
                                if (!rcToSend.NotifiesTexts.Any(x => x.TK == TextKind.TransferText && x.Text != trText)) rcToSend.NotifiesTexts.Add(new NotifyTextVM(TextKind.TransferText, trText));
                                if (string.IsNullOrEmpty(trText)) Errors.Add("Отсутствует текст сопроводительного письма");
                            }
                        }
                    }


                    // Outgoing cards must name the signer.
                    if (rcToSend.RcKind == RcType.Исходящие && string.IsNullOrEmpty(rcToSend.SenderName)) Errors.Add("В РК не задан реквизит \"Подписал\"");
                    break;
                }
                // Needs only the appeal ID number (see Check_019).
                case SoOperationKind.Отзыв_обращения_зарегистрированного_в_СО_Инициатива_ИПО: {
                    Check_019();
                    break;
                }
                // The strictest branch: cover documents, the personal-reception person,
                // correspondent or author postal index, region or SOATO, UNP, the full
                // registration check in Check_107_Async, and the signer surname.
                case SoOperationKind.Контроль_исполнения_обращения_ввод_контрольной_даты: {
                    // The return ends VerifyAsync at once, so no other check runs for an outgoing
                    // card here.
                    if (rcToSend.RcKind == RcType.Исходящие) {
                        Errors.Add("Невозможна отправка РК с видом \"Исходящие\"");
                        return;
                    }
                    // Only the first flagged cover document is reported.
                    var badSopr = rcToSend.CoverDocs.FirstOrDefault(x => x.NULL_CORR_NAME_SO);
                    if (badSopr != null) Errors.Add($"В сопр. документе {badSopr.OutNum} от {badSopr.OutDate} не удалось определить имя корреспондента");

                    // The SQL flat card gives the appeal type and is passed on to Check_107_Async.
                    var rcv = await Hatiko.CurrentProvider.GetFlatRcSqlAsync(rcToSend.Isn);
                    // oat is used below to tell a collective citizen letter (value 2) from a
                    // single-author one.
                    int oat = AppealSenderBase.GetAppealType(rcv);
                    // Only the first correspondent is examined.
                    var corrs = await Hatiko.CurrentProvider.GetRcCorrespsAsync(rcToSend.Isn);
                    var corr = corrs.FirstOrDefault();
                    var corrOrg = corr?.Organiz;

                    // For incoming cards and citizen letters, the submission form is read from the
                    // rubrics; any exception while reading it becomes an error.
                    if (rcToSend.RcKind == RcType.Входящие || rcToSend.RcKind == RcType.Письма_граждан) {
                        EdDelo.Rubric_CL[] s = await Hatiko.CurrentProvider.GetRubricsAsync(rcToSend.Isn);
                        try {
                            int fpoCode = DataExtractorToSend.Get_FormaPodachiObraschenia(s);
                            // For submission form codes 1 and 6, the first person in "Кому" must
                            // exist and have both LastName and MiddleName filled in.
                            if (fpoCode == 1 || fpoCode == 6) {
                                var whos = await Hatiko.CurrentProvider.GetWhosAsync(rcToSend.Isn);
                                if (whos.Length == 0) {
                                    Errors.Add("В реквизите \"Кому\" в РК не указано лицо, проводившее личный прием");
                                } else {
                                    var who = whos[0];
                                    if (string.IsNullOrEmpty(who.LastName) || string.IsNullOrEmpty(who.MiddleName)) {
                                        Errors.Add("У выбранного в реквизите \"Кому\" лица в справочнике СЭД \"Подразделения\" отсутствует значение в одном из реквизитов: Имя, Отчество");
                                    }
                                }
                            }
                        } catch (Exception ex) {
                            Errors.Add(ex.GetRootMessage());
                        }
                    }

                    // Postal index and region checks depend on the card kind; kinds not listed
                    // here skip this block.
                    switch (rcToSend.RcKind) {
                        case RcType.Входящие:
                        case RcType.Исходящие: {
                            // With no organization on the first correspondent, the index and
                            // region checks are skipped.
                            if (corrOrg != null) {
                                if (string.IsNullOrEmpty(corrOrg.PIndex)) InformNoPindex(Convert.ToString(corrOrg.Name));
                                // The OKATO code is taken from the region first, then from the
                                // "СОАТО" entry in the organization's note.
                                string okato = corrOrg.Region?.OKATO ?? corrOrg.Note.GetSoatoFromNote("СОАТО");
                                if (string.IsNullOrEmpty(okato)) Errors.Add("У корреспондента '" + Convert.ToString(corrOrg.Name) + "' не задан регион/СОАТО/код страны");
                            }
                            break;
                        }
                        case RcType.Письма_граждан: {
                            // Anonymous letters have no authors to check.
                            if (!rcToSend.IsAnonim) {
                                var authors = await Hatiko.CurrentProvider.GetRcAuthorsAsync(rcToSend.Isn);
                                // For appeal type 2, every author needs a postal index; region or
                                // SOATO is required for each author that lacks the note
                                // "so_stat_zay:2".
                                if (oat == 2) {
                                    var collDetails = new List<SO_Out_CollectiveAppealUser>(authors.Length);
                                    // Authors are read through null-conditional access for the
                                    // index, but plain access is used for the name and statuses.
                                    foreach (var author in authors) {
                                        string pindex = author?.PIndex;
                                        if (string.IsNullOrEmpty(pindex)) InformNoPindex(author.SignerName);
                                        if (!author.Statuses.Any(x => x.Note == "so_stat_zay:2")) { // тип заявителя "организация"
                                            string okato = author.Region?.OKATO ?? author.Note.GetSoatoFromNote("СОАТО");
                                            if (string.IsNullOrEmpty(okato)) Errors.Add("У адресата " + author.SignerFIO + " не задан регион/СОАТО/код страны");
                                        }
                                    }
                                } else {
                                    // Otherwise only the first author is checked, and a missing
                                    // author is an error.
                                    var author = authors.FirstOrDefault();
                                    if (author == null) {
                                        Errors.Add("Отсутствует корреспондент");
                                    } else {
                                        string pindex = author?.PIndex;
                                        if (string.IsNullOrEmpty(pindex)) InformNoPindex(author.SignerFIO);
                                        // UNP is required for an author with status note
                                        // "so_stat_zay:4" only when Category is present and is not
                                        // "Обособленное подразделение"; a null Category makes the
                                        // test null, not false, so no UNP is demanded then.
                                        if (author.Statuses.Any(x => x.Note == "so_stat_zay:4") && author.Category?.EqualsIgnoreCase("Обособленное подразделение") == false) {
                                            if (string.IsNullOrEmpty(author.UNP)) Errors.Add("Отсутствует УНП организации в справочнике \"Граждане\"");
                                        }
                                        // Region OKATO is tried first, then the note's "СОАТО"
                                        // entry, then its "КОД" entry; only when all three are
                                        // empty is an error added.
                                        string okato = author.Region?.OKATO;
                                        if (string.IsNullOrEmpty(okato)) {
                                            okato = author.Note.GetSoatoFromNote("СОАТО");
                                            if (string.IsNullOrEmpty(okato)) okato = author.Note.GetSoatoFromNote("КОД");
                                        }
                                        if (string.IsNullOrEmpty(okato)) Errors.Add("У адресата " + author.SignerFIO + " не задан регион/СОАТО/код страны");
                                    }
                                }
                            }
                            break;
                        }
                    }


                    // Outside citizen letters, a correspondent organization needs a UNP in the
                    // right format unless its name matches a sub-organization.
                    if (rcToSend.RcKind != RcType.Письма_граждан) {
                        if (corrOrg != null) {
                            // The sub-organization list comes from a shared singleton directory.
                            var subs = ReSubOrgs_SPR.Instance.GetAll();

                            // A case-insensitive match on the full name exempts the organization
                            // from the UNP check.
                            bool isSubOrg = subs.Any(x=>x.SubOrgFullName.EqualsIgnoreCase(Convert.ToString(corrOrg.Name)));
                            if (!isSubOrg) {
                                // An empty UNP and a badly formatted UNP give different messages.
                                if (string.IsNullOrEmpty(corrOrg.UNP)) {
                                    Errors.Add("У корреспондента '" + Convert.ToString(corrOrg.Name) + "' не задан УНП");
                                } else {
                                    if (! corrOrg.UNP.IsCorrectUnp()) Errors.Add("УНП '" + corrOrg.UNP + "' корреспондента '" + Convert.ToString(corrOrg.Name) + "' не соответствует формату");
                                }
                            }
                        }
                    }

                    // Runs the full registration checks, including kind, files, topic and, for
                    // executed cards, the execution data.
                    await Check_107_Async(rcv, filesToSend);

                    // Only incoming cards need the signer's surname on the first correspondent; a
                    // missing correspondent counts as missing.
                    if (string.IsNullOrEmpty(corr?.SignerFaml) && rcToSend.RcKind == RcType.Входящие) Errors.Add("Отсутствует ФИО подписавшего обращение");
                    break;
                }
                case SoOperationKind.Промежуточный_ответ_по_обращению_без_продления: {
                    Check_019();
                    break;
                }
                // Extending the term needs the ID number, a planned date, and a stored reason
                // text.
                case SoOperationKind.Запрос_дополнительных_сведений_у_заявителя_и_продление_срока_рассмотрения_обращения: {
                    CheckRcForIdNumberExistance();
                    // The planned date is read from the view model, not reloaded.
                    if (!rcToSend.PlanDate.HasValue) Errors.Add("Отсутствует плановая дата рассмотрения обращения");
                    string eder = OutAppealTextLinkRepo.GetText(rcToSend.Isn, TextKind.ZaprosDopSvedennyi_EReason);
                    // The reason text is added to NotifiesTexts in the same way as the other
                    // stored texts, then reported if empty.
                    if (!rcToSend.NotifiesTexts.Any(x => x.TK == TextKind.ZaprosDopSvedennyi_EReason && x.Text != eder)) rcToSend.NotifiesTexts.Add(new NotifyTextVM(TextKind.ZaprosDopSvedennyi_EReason, eder));
                    if (string.IsNullOrEmpty(eder)) Errors.Add("Отсутствует причина изменения срока исполнения обращения");
                    break;
                }
                case SoOperationKind.Отчет_об_исполнении_поручения_по_обращению: {
                    await Verify_210_Async();
                    break;
                }
                // Both operations check that linked repeat appeals carry a reason rubric and an
                // appeal ID.
                case SoOperationKind.Обращение_от_выраженных_чувств_или_некорректное:
                case SoOperationKind.Повторное_обращение_без_рассмотрения: {
                    CheckRcForIdNumberExistance();
                    // Links without a linked card are skipped; only links whose back-link category
                    // is Повторное_обращение are checked.
                    foreach (EdDelo.DpRefLink l in await Hatiko.CurrentProvider.GetRefLinksAsync(rcToSend.Isn)) {
                        if (l.RcLink == null) continue;
                        if (l.BackLinkCategory == LinkCategory.Повторное_обращение) {
                            // Rubrics are reloaded for each matching link, so several repeat links
                            // can add the same reason error more than once.
                            var rubrics300 = await Hatiko.CurrentProvider.GetRubricsAsync(rcToSend.Isn);
                            bool e300 = DataExtractorToSend.IsExistsRepeatAppealReason(rubrics300);
                            if (!e300) {
                                Errors.Add("В реквизите Рубрика отсутствует причина повторного обращения");
                            }
                            // The ID is read from the linked card's note.
                            string idn = l.RcLink.Note.GetSoIdnFromNote();
                            if (string.IsNullOrEmpty(idn)) {
                                Errors.Add("Документ №" + l.RcLink.RegNumber + " от" + l.RcLink.RegDate.ToShortDateString() + ": " + "В связанных РК (связка '" + l.BackLinkName + "')отсутствует идентификационный номер обращения в СО");
                                // This break leaves only the link loop, so later links are not
                                // checked after the first one missing an ID.
                                break;
                            }
                        }
                    }
                    break;
                }
                // Same addressee handling as the redirect branch, without the control report,
                // notice texts or resolution checks.
                case SoOperationKind.Перенаправить_повторное_обращение: {
                    CheckRcForIdNumberExistance();
                    CheckFiles(filesToSend);
                    CheckFilesCountAndSize(filesToSend);
                    CheckFilesEdses(filesToSend);
                    dynamic[] cats = await Hatiko.CurrentProvider.Vocabularies.GetClassifItemsAsync(VocabularyKind.Category);
                    foreach (OutRcAddresse adr in rcToSend.Addresses) {
                        if (!adr.MarkToSend) continue;
                        if (!adr.IsOrg) {
                            Errors.Add("Адресат \"" + adr.Caption + "\" должен быть организацией");
                        } else {
                            if (adr.DataSource.CategoryIsn != null) {
                                var cat = cats.FirstOrDefault(x => x.Isn == adr.DataSource.CategoryIsn);
                                string catName = Convert.ToString(cat.Name);
                                if (catName.EqualsIgnoreCase("обособленное подразделение")) adr.RedirectTo = RedirectToKind.Перенаправить_в_обособленное;
                                else adr.RedirectTo = CheckUnp(adr) ? RedirectToKind.Перенаправить : RedirectToKind.Данные_не_введены;
                            } else adr.RedirectTo = CheckUnp(adr) ? RedirectToKind.Перенаправить : RedirectToKind.Данные_не_введены;
                        }
                    }
                    break;
                }
                // Instead of an appeal ID number, the card's note must carry the request Guid
                // being answered.
                case SoOperationKind.Обращение_организации_для_разъяснения_гражданином: {
                    // Any error from parsing the Guid is reported rather than thrown.
                    CheckAppealGuiExistance();
                    CheckFiles(filesToSend);
                    CheckFilesCountAndSize(filesToSend);
                    CheckFilesEdses(filesToSend);
                    dynamic[] cats = await Hatiko.CurrentProvider.Vocabularies.GetClassifItemsAsync(VocabularyKind.Category);
                    foreach (OutRcAddresse adr in rcToSend.Addresses) {
                        if (!adr.MarkToSend) continue;
                        if (!adr.IsOrg) {
                            Errors.Add("Адресат \"" + adr.Caption + "\" должен быть организацией");
                        } else {
                            if (adr.DataSource.CategoryIsn != null) {
                                var cat = cats.FirstOrDefault(x => x.Isn == adr.DataSource.CategoryIsn);
                                string catName = Convert.ToString(cat.Name);
                                // CheckUnp is called with addErr false, so a missing or bad UNP
                                // only sets Данные_не_введены without adding an error.
                                if (catName.EqualsIgnoreCase("обособленное подразделение")) adr.RedirectTo = RedirectToKind.Перенаправить_в_обособленное;
                                else adr.RedirectTo = CheckUnp(adr, false) ? RedirectToKind.Перенаправить : RedirectToKind.Данные_не_введены;
                            } else adr.RedirectTo = CheckUnp(adr, false) ? RedirectToKind.Перенаправить : RedirectToKind.Данные_не_введены;
                        }
                    }
                    break;
                }
            }
        }
        #endregion Main Methods =====================================================================





        #region Methods =============================================================================
        /// <summary>
        /// Checks a report on executing an instruction: the card must be incoming or a citizen
        /// letter with a planned date, and exactly one resolution must be marked for sending.
        /// Problems with that resolution are gathered under a numbered header and added as one
        /// multi-line error.
        /// </summary>
        private async Task Verify_210_Async() {
            CheckRcForIdNumberExistance();
            DpFlatRc flatRc210 = await Hatiko.CurrentProvider.GetFlatRcAsync(rcToSend.Isn, false);
            if (flatRc210.Kind != RcType.Входящие && flatRc210.Kind != RcType.Письма_граждан) Errors.Add("РК должна быть вида входящие или письма граждан");
            if (!flatRc210.PlanDate.HasValue) Errors.Add("Не задана плановая дата РК");

            EdDelo.EdResolution[] rc210Resols = await Hatiko.CurrentProvider.GetRcResolutionsAsync(rcToSend.Isn);
            // A resolution is marked for sending when its Note contains "СО:", compared
            // case-insensitively.
            var resolsToSend = rc210Resols.Where(x => x.Note.ContainsIgnoreCase("СО:")).ToArray();
            if (resolsToSend.Length == 0) {
                Errors.Add("Отсутствует резолюция для отправки");
                return;
            }
            // Zero or several marked resolutions stop the check here, because the remaining rules
            // assume a single one.
            if (resolsToSend.Length > 1) {
                Errors.Add("В документе более одной резолюции для отправки");
                return;
            }

            // The first entry is a header naming the resolution's Weight; the line-by-line
            // problems follow it.
            var resolErrors = new List<string>();
            var resolToSend = resolsToSend.First();
            resolErrors.Add($"Поручение №{resolToSend.Weight}:");

            // Defaults to today and is replaced by the resolution's FactDate, or else by the
            // latest FactDate of its final replies.
            DateTime resolutionExecutionDate = DateTime.Today;
            if (resolToSend.FactDate.HasValue) resolutionExecutionDate = resolToSend.FactDate.Value;
            else {
                // A reply counts as final when its StationK name, trimmed and compared
                // case-insensitively, is "окончательный" or "окончательное". Example: final
                // replies dated the 10th and the 12th give the 12th.
                var repliesWithFinal = resolToSend.Replies.Where(x => x.FactDate.HasValue && ("окончательный".EqualsIgnoreCase(x.StationK?.Name?.Trim()) || "окончательное".EqualsIgnoreCase(x.StationK?.Name?.Trim()))).ToArray();
                if (repliesWithFinal.Length == 0) resolErrors.Add("- отсутствует фактическая дата исполнения поручения");
                else resolutionExecutionDate = repliesWithFinal.Max(x => x.FactDate.Value);
            }

            // The remote appeal is fetched by ID; when it is found, the execution date must not be
            // after its ExecutionPeriod. Example: execution on the 12th with a period ending on
            // the 11th adds an error.
            dynamic remoteApl = await AppealsDownloader.GetShortAppealAsync(_ss, rcToSend.AppealIdNumber);
            if (remoteApl != null) {
                // ExecutionPeriod comes from a dynamic object and is converted with
                // Convert.ToDateTime.
                DateTime executionPeriod = Convert.ToDateTime(remoteApl.AppealDetails.ExecutionPeriod);
                if (resolutionExecutionDate.Date > executionPeriod.Date) {
                    resolErrors.Add("- дата исполнения поручения (" + resolutionExecutionDate.Date.ToShortDateString() + ") больше срока исполнения обращения в СО (" + executionPeriod.Date.ToShortDateString() + ")");
                }
            }

            // Unlike the date search above, this list keeps final replies with or without a
            // FactDate, so missing report dates can be named per executor.
            var finalReplies = resolToSend.Replies.Where(x => "окончательный".EqualsIgnoreCase(x.StationK?.Name?.Trim()) || "окончательное".EqualsIgnoreCase(x.StationK?.Name?.Trim())).ToArray();
            if (finalReplies.Length == 0) {
                resolErrors.Add("- отсутствует исполнитель с окончательным состоянием исполнения");
            } else {
                // Executor surnames are de-duplicated, so one executor with several undated final
                // replies is named once.
                string[] noFactDateExecutors = finalReplies.Where(x => !x.FactDate.HasValue).Select(x => x.Executor?.Surname).Distinct().ToArray();
                foreach (string executor in noFactDateExecutors) resolErrors.Add("- у исполнителя \"" + executor + "\" отсутствует дата отчета");
            }

            // The main final reply is chosen by the highest Main value first, then the lowest
            // OrderExec.
            var mainFinalReply = finalReplies.OrderByDescending(x => x.Main).ThenBy(x => x.OrderExec).FirstOrDefault();
            // The summary file is found by its trimmed Description; with no final reply it stays
            // null and its absence is reported too.
            var summaryFile = mainFinalReply?.Files.FirstOrDefault(x => x.Description.Trim().EqualsIgnoreCase("Сводный результат.txt"));
            if (summaryFile == null) resolErrors.Add("- отсутствует файл \"Сводный результат.txt\"");
            else if (summaryFile.SigCount == 0) resolErrors.Add("- у файла \"Сводный результат.txt\" отсутствует ЭЦП");

            // Only the header was added if the count is 1, so the block reaches Errors only when
            // at least one problem was found.
            if (resolErrors.Count > 1) Errors.Add(string.Join("\r\n", resolErrors));
        }


        /// <summary>
        /// Verifies the signature of the first file passed in; VerifyAsync calls it with exactly
        /// one file.
        /// </summary>
        private async Task CheckFileFor011ToSendAsync(SedRcFile_BVM[] files) {
            // The whole check is skipped unless the EDS_VerifyOutgoing setting is on.
            if (AppSettingsHelper.Main.EDS_VerifyOutgoing) {
                var rtf = files.First();
                if (rtf.Sigs.Length == 0) {
                    Errors.Add("Файл \"" + rtf.Filename + "\" - нет подписи для отправки");
                    return;
                }

                // The file is unloaded to the temp directory, and the first signature is written,
                // decoded from Base64, to a temp file so AvVerifier can compare the two files.
                string unloadedFilePath = await Hatiko.CurrentProvider.UnloadFileAsync(rcToSend.Isn, rtf.FileIsn, Path.GetTempPath(), true);

                string edsPath = Path.GetTempFileName();
                // Only the first signature of the file is verified.
                byte[] bytes = Convert.FromBase64String(rtf.Sigs[0].Content);
                File.WriteAllBytes(edsPath, bytes);
                AvCmResultModel avResult = AvVerifier.AvVerifyEdsAsFile(unloadedFilePath, edsPath);
                // The verifier's own text is appended after the file name.
                if (avResult.Code != AvCmResult.Success) {
                    Errors.Add("Файл \"" + rtf.Filename + "\" - " + avResult.Text);
                }
                // Temp files are deleted best-effort; a failure to delete is ignored.
                try {
                    File.Delete(unloadedFilePath);
                } catch { ; }
                try {
                    File.Delete(edsPath);
                } catch { ; }
            }
        }


        /// <summary>
        /// Acts only when IsControl is 1: a report text file must exist, be signed, and pass
        /// verification of its first signature.
        /// </summary>
        private async Task CheckIsControlWithTextAsync() {
            if (rcToSend.IsControl == 1) {
                // The first file flagged IsReportTextFile is used, whether or not it is marked for
                // sending.
                var rtf = rcToSend.Files.FirstOrDefault(x => x.IsReportTextFile);
                if (rtf == null) {
                    Errors.Add("Отсутствует файл текста отчёта \"Отчёт для организаций на контроле.txt\" / \"Отчет для организаций на контроле.txt\"");
                    return;
                }
                if (!rtf.Sigs.Any()) {
                    Errors.Add("Файл \"" + rtf.Filename + "\" - нет подписи для отправки");
                    return;
                }

                // u is the unloaded original; the check runs on a re-encoded copy.
                string u = await Hatiko.CurrentProvider.UnloadFileAsync(rcToSend.Isn, rtf.FileIsn, Path.GetTempPath(), true);
                string rtfPath = Path.GetTempFileName();
                // The text is read with File.ReadAllText, which detects a BOM, and written back as
                // UTF-8 bytes without a BOM, so the signature is checked against that form of the
                // text.
                File.WriteAllBytes(rtfPath, Encoding.UTF8.GetBytes(File.ReadAllText(u)));
                string edsPath = Path.GetTempFileName();
                // The first signature is written, decoded from Base64, to its own temp file.
                File.WriteAllBytes(edsPath, Convert.FromBase64String(rtf.Sigs[0].Content));

                // A non-success result is reported with the verifier's text.
                AvCmResultModel avResult = AvVerifier.AvVerifyEdsAsFile(rtfPath, edsPath);
                if (avResult.Code != AvCmResult.Success) {
                    Errors.Add("Файл \"" + rtf.Filename + "\" - " + avResult.Text);
                }
                // All three temp files are removed best-effort.
                try {
                    File.Delete(u);
                } catch { ; }
                try {
                    File.Delete(rtfPath);
                } catch { ; }
                try {
                    File.Delete(edsPath);
                } catch { ; }
            }
        }


        /// <summary>
        /// Checks the file flagged IsAplConsTextFile: a missing file is not an error, an unsigned
        /// one is, and a signed one must pass verification.
        /// </summary>
        [Obsolete("TODO 65 - не забыть")]
        private async Task CheckIsControlWithAplConsTextAsync() {
            // Only the first flagged file is examined.
            var rtf = rcToSend.Files.FirstOrDefault(x => x.IsAplConsTextFile);
            if (rtf == null) {
                return;
            }
            // Unlike the control report check, this one does not depend on IsControl.
            if (!rtf.Sigs.Any()) {
                Errors.Add("Файл \"" + rtf.Filename + "\" - нет подписи для отправки");
                return;
            }

            // The file is unloaded and re-encoded to UTF-8 without a BOM, as in the control report
            // check.
            string u = await Hatiko.CurrentProvider.UnloadFileAsync(rcToSend.Isn, rtf.FileIsn, Path.GetTempPath(), true);
            string rtfPath = Path.GetTempFileName();
            // Reading through File.ReadAllText means the verified bytes are the decoded text, not
            // the raw unloaded bytes.
            File.WriteAllBytes(rtfPath, Encoding.UTF8.GetBytes(File.ReadAllText(u)));

            // Here the Base64 signature is passed straight to the verifier instead of being
            // written to a file first.
            AvCmResultModel avResult = AvVerifier.AvVerifyEdsAsBase64(rtfPath, rtf.Sigs[0].Content);
            if (avResult.Code != AvCmResult.Success) {
                Errors.Add("Файл \"" + rtf.Filename + "\" - " + avResult.Text);
            }
            try {
                File.Delete(u);
            } catch { ; }
            try {
                File.Delete(rtfPath);
            } catch { ; }
        }


        /// <summary>
        /// Shared message for a missing postal index; the caller supplies the name to show.
        /// </summary>
        private void InformNoPindex(string corr) {
            Errors.Add("У корреспондента '" + corr + "' отсутствует индекс");
        }


        /// <summary>
        /// Returns true only when the addressee's UNP is non-empty and passes IsCorrectUnp. With
        /// addErr false a failure returns false without adding a message.
        /// </summary>
        private bool CheckUnp(OutRcAddresse adr, bool addErr = true) {
            if (!string.IsNullOrEmpty(adr.UNP) && adr.UNP.IsCorrectUnp()) {
                return true;
            } else {
                if (addErr) Errors.Add("Адресат \"" + adr.Caption + "\" – отсутствует или неверное значение УНП в справочнике организаций СЭД");
                return false;
            }
        }


        /// <summary>
        /// The appeal ID must be present on the view model; its format is not checked here.
        /// </summary>
        private void CheckRcForIdNumberExistance() {
            if (string.IsNullOrEmpty(rcToSend.AppealIdNumber)) Errors.Add("В примечании РК отсутствует идентификационный номер обращения");
        }


        /// <summary>
        /// Reads the request Guid from the card's note; both Guid.Empty and a parsing exception
        /// produce the same base message, with the exception text appended in the second case.
        /// </summary>
        private void CheckAppealGuiExistance() {
            try {
                Guid q = rcToSend.Note.GetZoZaprosGuidFromNote();
                if (q == Guid.Empty) Errors.Add("В примечании РК отсутствует идентификатор запроса на который даётся ответ");
            } catch (Exception ex) {
                Errors.Add($"В примечании РК отсутствует идентификатор запроса на который даётся ответ ({ex.GetRootMessage()})");
            }
        }


        /// <summary>
        /// Shared by two operations; it only requires the appeal ID number.
        /// </summary>
        private void Check_019() {
            CheckRcForIdNumberExistance();
        }


        /// <summary>
        /// Registration checks: card kind, marked files, content, topic and subtopic from rubrics,
        /// submission form and appeal kind. For a card with a FactDate, it also needs a decision
        /// rubric, a case number and an answer form.
        /// </summary>
        private async Task Check_107_Async(DpFlatRc rc2, SedRcFile_BVM[] filesToSend) {
            // The kind error does not stop the remaining checks.
            if (rcToSend.RcKind != RcType.Входящие && rcToSend.RcKind != RcType.Письма_граждан) Errors.Add("Отправлять можно только РК с видом Входящие и Письма граждан");
            CheckFiles(filesToSend);
            CheckFilesCountAndSize(filesToSend);
            CheckFilesEdses(filesToSend);
            if (string.IsNullOrEmpty(rcToSend.Annotat)) Errors.Add("Отсутствует содержание обращения");

            EdDelo.Rubric_CL[] rubricsFromRc = await Hatiko.CurrentProvider.GetRubricsAsync(rcToSend.Isn);

            DataExtractorToSend.GetTopicAndSubTopic(rubricsFromRc, out string tema, out string podtema);
            if (string.IsNullOrEmpty(tema)) Errors.Add("Не удалось определить тему обращения по рубрикам");
            // An empty subtopic is accepted only when the topic is "26", "27", "28" or "29".
            if (string.IsNullOrEmpty(podtema)) {
                if (tema != "26" && tema != "27" && tema != "28" && tema != "29") Errors.Add("Не удалось определить подтему обращения по рубрикам");
            }

            // These two calls are made only for their exceptions; their results are discarded and
            // any exception message becomes an error.
            try {
                DataExtractorToSend.Get_FormaPodachiObraschenia(rubricsFromRc, true);
            } catch (Exception ex) {
                Errors.Add(ex.GetRootMessage());
            }

            try {
                DataExtractorToSend.GetAppealKindByRubric(rubricsFromRc);
            } catch (Exception ex) {
                Errors.Add(ex.GetRootMessage());
            }

            // FactDate on the passed card decides whether the execution fields are required.
            if (rc2.FactDate.HasValue) {
                long? csr = DataExtractorToSend.GetCompleteStatusToCheck(rubricsFromRc);
                if (csr == null) Errors.Add("Не найдена рубрика \"Решение по обращению\" в РК");
                string caseNum = await DataExtractorToSend.GetCaseNumAsync(rcToSend.Isn);
                if (string.IsNullOrEmpty(caseNum)) Errors.Add("Не удалось определить номер дела исполненного обращения");
                int[] arf = DataExtractorToSend.GetFormOfAnswerToCheck(rubricsFromRc);
                if (arf.Length == 0) Errors.Add("Рубрика формы ответа не найдена/содержит недопустимое значение");
            }
        }


        /// <summary>
        /// Runs before every operation's own checks.
        /// </summary>
        private void Check_Addresse(OutRcViewModel outRc) {
            // проверяем, что адресаты есть
            OutRcAddresse[] al = outRc.Addresses.Where(x => x.MarkToSend).ToArray();
            // At least one addressee must be marked for sending.
            if (al.Length == 0) Errors.Add("Отсутствуют адресаты для отправки");
            else {
                // Duplicates are found by Caption with the default, case-sensitive comparison.
                // Example: two marked addressees both captioned "A" give one error.
                var g = al.GroupBy(x => x.Caption);
                if (g.Any(x => x.Count() > 1)) Errors.Add("В списке адресатов есть дублирование");
            }
        }


        /// <summary>
        /// Adds one error per marked file whose extension is not in AllowExts; the message lists
        /// the allowed extensions from the constant.
        /// </summary>
        private void CheckFiles(SedRcFile_BVM[] filesToSend) {
            const string allowExtsString = ".png;.pdf;.jpg;.jpeg;.tiff;.tif;.doc;.docx;.xls;.xlsx;.rtf";
            foreach (var fi in filesToSend) {
                // FileExtension is compared as stored, including its leading dot and case.
                if (!AllowExts.Contains(fi.FileExtension)) Errors.Add("Расширение файла '" + fi.Filename + "' недопустимо для отправки\r\n(Доступные: " + allowExtsString + ")");
            }
        }


        /// <summary>
        /// One error covers both limits: more than five files, or any file whose Size exceeds
        /// 15360.
        /// </summary>
        private void CheckFilesCountAndSize(SedRcFile_BVM[] filesToSend) {
            // Example: six small files fail on the count; three files with one of Size 20000 fail
            // on the size; five files each of Size 15360 pass.
            if (filesToSend.Length > 5 || filesToSend.Length <= 5 && filesToSend.Any(x => x.Size > 15360)) Errors.Add("Отправлять можно не более 5 файлов, размер каждого файла не должен превышать 15 МБ");
        }


        /// <summary>
        /// Rejects signatures whose content includes the multi-line attribute found by
        /// EdsContentParser. Which signatures are examined depends on the signing settings, and the
        /// whole check is skipped when sending signatures is denied.
        /// </summary>
        private void CheckFilesEdses(SedRcFile_BVM[] filesToSend, bool forceCheckEds = false) {
            // With EDS_DenySendSigns on, no signature is examined.
            if (AppSettingsHelper.Main.EDS_DenySendSigns) return;
            foreach (var fi in filesToSend) {
                foreach (RkFileSign v in fi.Sigs) {
                    // With EDS_SendOnlyExactEdsKind on, only signatures of the configured kind are
                    // examined; when that kind is 3, signatures of kind 0 or 3 are examined.
                    if (AppSettingsHelper.Main.EDS_SendOnlyExactEdsKind) {
                        if (AppSettingsHelper.Main.EDS_OutSignKindIsn == 3) {
                            if (v.SignKindIsn == 0 || v.SignKindIsn == 3) {
                                if (EdsContentParser.IsEdsContainsEosMultiAttr(v.Content)) Errors.Add("ЭЦП файла \"" + fi.Filename + "\" не применима для передачи в СО (содержит многострочный OID ... 1.7.1)");
                            }
                        } else if (v.SignKindIsn == AppSettingsHelper.Main.EDS_OutSignKindIsn) {
                            // A signature whose kind matches the configured kind is examined;
                            // other kinds are skipped.
                            if (EdsContentParser.IsEdsContainsEosMultiAttr(v.Content)) Errors.Add("ЭЦП файла \"" + fi.Filename + "\" не применима для передачи в СО (содержит многострочный OID ... 1.7.1)");
                        }
                    } else {
                        // Without the exact-kind setting, every signature of every file is
                        // examined.
                        if (EdsContentParser.IsEdsContainsEosMultiAttr(v.Content)) Errors.Add("ЭЦП файла \"" + fi.Filename + "\" не применима для передачи в СО (содержит многострочный OID ... 1.7.1)");
                    }
                }
            }
        }


        #endregion Methods ===========================================================================
    }
}
