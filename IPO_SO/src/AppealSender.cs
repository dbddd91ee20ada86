/*
 * Sends one prepared operation of an outgoing registration card to СО and records the outcome on
 * the card's view model. SendAsync marks the card as in transit and gets the report text and its
 * signature. It then picks the СО call by the card's SoOperation and builds its parameters from
 * the card, its rubrics, resolutions, files and applicant, using the Create_ and GetApplicantAsync
 * helpers. ProcessAnswer then evaluates the answer, and its result sets SentProgress, except for
 * redirection, which processes the answer of each addressee group itself. The instance holds the
 * organization settings for all of these calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EdDelo;
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using VeldeLin;

namespace IPO_SO
{
    /// <summary>
    /// Отправляет операцию РК (SoOperation) тем методом СО, который ей нужен, и обрабатывает ответ.
    /// Создаётся с настройками организации на одну отправку.
    /// </summary>
    internal sealed class AppealSender : AppealSenderBase, IDisposable
    {
        public AppealSender(MyOrgStoredSettings ss) : base(ss)
        {
        }

        /// <summary>
        /// Dispose only clears the inherited _lastSendedFilesToSaveInDB list and releases nothing
        /// else.
        /// </summary>
        public void Dispose() => _lastSendedFilesToSaveInDB.Clear();

        /// <summary>
        /// Every СО call in this class writes to the one Sender_Logger instance.
        /// </summary>
        static IEdLogger Log => Sender_Logger.Instance;

        /// <summary>
        /// Итог в SentProgress: принято в СО (ответ 200) или нет; исключение - отправка не выполнена.
        /// </summary>
        public async Task SendAsync(OutRcViewModel rc)
        {
            // Consts.MethodName() passes "SendAsync" as the caller name for the log entry.
            Log.Write($"Отправка {rc.ShortCaption}: {rc.SoOperationCaption}...", Consts.MethodName());
            // The in-transit state is set before the first await. This method does not change it
            // again if a later step throws.
            rc.SentProgress = SendProgressKind.ВПути;
            await ReplaceIsnIfNeeded(rc);
            // Item1 is the report text and Item2 is its signature. Both are stored on the card and
            // passed to every call below that takes a report.
            var report = await GetReportTextAndSig(rc);
            rc.ReportTxtToSend = report.Item1;
            rc.ReportSigToSend = report.Item2;
            // This is the СО number of the appeal. The creating and uploading branches replace it
            // on the card with the number that СО returns.
            var idn = rc.AppealIdNumber;
            RequestResult rr;
            // Each group of cases maps several operation kinds to one СО method. A kind without a
            // case reaches default and throws, so a new operation kind needs a case here.
            switch (rc.SoOperation)
            {
                case SoOperationKind.Отозвать_обращение:
                case SoOperationKind.PriznatqUtrativIimRazyasneno:
                    // Withdrawal sends the card's marked files as upload files, together with the
                    // report text and signature.
                    rr = await SoCore._010_WithdrawAsync(Log, _ss, idn, await GetMarkedFilesToSendAsync<UploadFile>(rc), null, report.Item1, report.Item2);
                    break;
                case SoOperationKind.Оставить_обращение_без_рассмотрения_по_существу:
                case SoOperationKind.Обращение_от_выраженных_чувств_или_некорректное:
                case SoOperationKind.Повторное_обращение_без_рассмотрения:
                case SoOperationKind.DENY:
                    // Leaving an appeal without consideration sends the card annotation and the
                    // marked files, each with its first signature, as built by
                    // GetReportFilesAsync.
                    rr = await SoCore._011_WithoutConsiderationAsync(Log, _ss, idn, rc.Annotat, await GetReportFilesAsync(rc), null, report.Item1, report.Item2);
                    break;
                case SoOperationKind.Предоставить_Ответ_по_существу_Статус_IV:
                case SoOperationKind.Предоставить_Разъяснение_Заявителю_по_обращению_ранее_оставленному_без_рассмотрения_по_существу:
                case SoOperationKind._013_Завершить_процесс_рассмотрения_обращения:
                case SoOperationKind.CLOSE_WITH_RESPONSE:
                    {
                        // The rubrics supply both the answer forms and the completion status for
                        // the 013 call.
                        var rubrics = await Hatiko.CurrentProvider.GetRubricsAsync(rc.Isn);
                        // The answer text and its signature are passed as separate arguments to
                        // the 013 call.
                        var cons = await GetAplConsTextAndSig(rc);
                        var files = await GetMarkedFilesToSendAsync<UploadFile>(rc, new[] { Statiko.APL_CONS_FILENAME });
                        var forms = DataExtractorToSend.GetFormOfAnswerToCheck(rubrics);
                        var caseNum = await DataExtractorToSend.GetCaseNumAsync(rc.Isn);
                        // When the rubrics give no completion status, 0 is sent.
                        var status = DataExtractorToSend.GetCompleteStatusToCheck(rubrics) ?? 0;
                        rr = await SoCore._013_CompleteAsync(Log, _ss, idn, rc.Number, cons.Item1, forms, caseNum, files, cons.Item2, status, null, report.Item1, report.Item2);
                        break;
                    }
                case SoOperationKind.Переадресовать_обращение_полностью:
                case SoOperationKind.Переадресовать_часть_вопросов_по_обращению:
                case SoOperationKind.Перенаправить_повторное_обращение:
                    // Redirection sends its own requests and processes each answer itself, so this
                    // branch returns without the shared ProcessAnswer step at the end.
                    rc.SentProgress = await RedirectAsync(rc, report) ? SendProgressKind.appealSentSo_and_LocallyAccepted : SendProgressKind.appealSentSo_but_LocallyError;
                    return;
                case SoOperationKind._019_Принять_обращение_к_сведению:
                case SoOperationKind.Отзыв_обращения_зарегистрированного_в_СО_Инициатива_ИПО:
                case SoOperationKind.Промежуточный_ответ_по_обращению_без_продления:
                    // These kinds only ask СО to take the appeal into account; no report or files
                    // are sent.
                    rr = await SoCore.TakeIntoAccountAsync(Log, _ss, idn);
                    break;
                case SoOperationKind.Запрос_дополнительных_сведений_у_заявителя_и_продление_срока_рассмотрения_обращения:
                case SoOperationKind._200_Изменить_срок_исполнения_обращения:
                    // A card without a plan date fails with OutVerifyErrorException before any
                    // request. The second argument is the text stored for the card under
                    // TextKind.ZaprosDopSvedennyi_EReason.
                    rr = await SoCore.EditExecutionPeriodAsync(Log, _ss, idn, rc.PlanDate ?? throw new OutVerifyErrorException("Отсутствует плановая дата"),
                        OutAppealTextLinkRepo.GetText(rc.Isn, TextKind.ZaprosDopSvedennyi_EReason));
                    break;
                case SoOperationKind.Отчет_об_исполнении_поручения_по_обращению:
                case SoOperationKind._210_Создать_резолюцию:
                    // The parameters come from the card's single resolution marked "СО:", as built
                    // by Create_210_ParamAsync.
                    rr = await SoCore.CreateResolutionAsync(Log, _ss, await Create_210_ParamAsync(rc));
                    break;
                case SoOperationKind._300_Редактировать_обращение_ФП:
                    {
                        // The flat card data gives the appeal type, and the rubrics give the topic
                        // and subtopic codes.
                        var flat = await Hatiko.CurrentProvider.GetFlatRcSqlAsync(rc.Isn);
                        DataExtractorToSend.GetTopicAndSubTopic(await Hatiko.CurrentProvider.GetRubricsAsync(rc.Isn), out var tema, out var podtema);
                        rr = await SoCore.EditElectronicOrgAsync(Log, _ss, new EditElectronicOrgParams(_ss)
                        {
                            regNumber = idn,
                            briefSummary = rc.Annotat,
                            registrationNumberSED = rc.Number,
                            topicCode = tema,
                            SubTopicCode = podtema,
                            appealType = GetAppealType(flat)
                        });
                        break;
                    }
                case SoOperationKind._310_Редактировать_обращение_РКК:
                    rr = await SoCore.EditOrgAsync(Log, _ss, await Create_310_ParamAsync(rc, await Hatiko.CurrentProvider.GetFlatRcSqlAsync(rc.Isn)));
                    break;
                case SoOperationKind._400_Отправить_запрос_по_обращению:
                    // The request goes only to addressees that are marked for sending and are
                    // organizations; each is identified by its UNP and caption.
                    rr = await SoCore.CreateAppealRequestFormAsync(Log, _ss, idn,
                        rc.Addresses.Where(x => x.MarkToSend && x.IsOrg).Select(x => new OrgInfo { unp = x.UNP, fullNameRus = x.Caption }).ToList(),
                        rc.Annotat, await GetMarkedFilesToSendAsync<UploadFile>(rc));
                    break;
                case SoOperationKind._500_Отправить_ответ_на_запрос:
                case SoOperationKind.Обращение_организации_для_разъяснения_гражданином:
                    // The request being answered is identified by a GUID read from the card's
                    // note.
                    rr = await SoCore.CreateAppealResponseFormAsync(Log, _ss, rc.Note.GetZoZaprosGuidFromNote(), rc.Annotat, await GetMarkedFilesToSendAsync<UploadFile>(rc));
                    break;
                case SoOperationKind.Контроль_исполнения_обращения_ввод_контрольной_даты:
                case SoOperationKind._107_Создать_обращение_со_статусом_Зарегистрировано:
                case SoOperationKind._111_Создать_обращение_со_статусом_Оставлено_без_рассмотрения_по_существу:
                case SoOperationKind._119_Зарегистрировать_обращение_и_принять_его_к_сведению:
                    {
                        var flat = await Hatiko.CurrentProvider.GetFlatRcSqlAsync(rc.Isn);
                        var data = await Create_AppealData_ForCreateOrgAsync(_ss, rc.Isn, flat);
                        var files = await GetMarkedFilesToSendAsync<SO_Out_File>(rc);
                        var apl = await GetApplicantAsync(rc, flat);
                        // Only one applicant form is sent. A collective list wins, then an
                        // individual; otherwise the organization is used.
                        if (apl.col != null)
                            rr = await SoCore.CreateObrByColAsync(Log, _ss, data, apl.col, files);
                        else if (apl.ind != null)
                            rr = await SoCore.CreateObrByFizAsync(Log, _ss, data, apl.ind, files);
                        else
                            rr = await SoCore.CreateObrByOrgAsync(Log, _ss, data, apl.org, files);
                        // The new СО number goes onto the card. If СО returned none, the old
                        // number stays.
                        rc.AppealIdNumber = rr.NewRegnum ?? idn;
                        // 111 и 119: созданное (зарегистрированное) обращение затем оставляется без рассмотрения (011) или принимается к сведению (019)
                        if (rr.NewRegnum != null && rc.SoOperation == SoOperationKind._111_Создать_обращение_со_статусом_Оставлено_без_рассмотрения_по_существу)
                            rr = await SoCore._011_WithoutConsiderationAsync(Log, _ss, rr.NewRegnum, rc.Annotat, new List<OutReportFile>(), null, report.Item1, report.Item2);
                        if (rr.NewRegnum != null && rc.SoOperation == SoOperationKind._119_Зарегистрировать_обращение_и_принять_его_к_сведению)
                            rr = await SoCore.TakeIntoAccountAsync(Log, _ss, rr.NewRegnum);
                        break;
                    }
                case SoOperationKind.UNLOAD:
                case SoOperationKind._600_Загрузить_обращение:
                    {
                        var flat = await Hatiko.CurrentProvider.GetFlatRcSqlAsync(rc.Isn);
                        var apl = await GetApplicantAsync(rc, flat);
                        // All three applicant fields are set from the tuple; GetApplicantAsync
                        // fills at most one of them.
                        var p = new UploadAppealParams(_ss);
                        p.UploadAppealData.AppealDetails = await Create_AppealData_UnloadAppealAsync(_ss, rc.Isn, flat);
                        p.UploadAppealData.LegalEntityDetails = apl.org;
                        p.UploadAppealData.IndividualDetails = apl.ind;
                        p.UploadAppealData.CollectiveAppealUsers = apl.col;
                        p.UploadAppealData.Files = (await GetMarkedFilesToSendAsync<UploadFile>(rc)).ToList();
                        rr = await SoCore.UploadAppealAsync(Log, _ss, p);
                        // As with creation, the returned number replaces the card's number only
                        // when СО gives one.
                        rc.AppealIdNumber = rr.NewRegnum ?? idn;
                        break;
                    }
                default:
                    throw new Exception("Операция " + rc.SoOperationCaption + " не отправляется в СО");
            }
            // The boolean result of ProcessAnswer selects one of the two sent states.
            rc.SentProgress = await ProcessAnswer(rr, _ss, rc) ? SendProgressKind.appealSentSo_and_LocallyAccepted : SendProgressKind.appealSentSo_but_LocallyError;
        }

        /// <summary>
        /// 210: поручение РК с отметкой "СО:" в примечании, окончательные отчёты его исполнителей
        /// и сводный результат (файл РК "Сводный результат.txt").
        /// </summary>
        public async Task<CreateResolutionParams> Create_210_ParamAsync(OutRcViewModel rc)
        {
            // Single requires exactly one resolution whose note contains "СО:" in any letter case;
            // none or several throw InvalidOperationException.
            var resol = (await Hatiko.CurrentProvider.GetRcResolutionsAsync(rc.Isn)).Single(x => x.Note.ContainsIgnoreCase("СО:"));
            // Item2 of this result becomes the author's name and position. A null result leaves
            // that field null.
            var author = await QueriesList.GetResolNoteAndAuthor(rc.Isn);
            // Only replies whose state name, trimmed and compared in any letter case, is
            // "окончательный" or "окончательное" are counted. They are sorted by Main descending,
            // then by OrderExec.
            var finals = resol.Replies.Where(x => "окончательный".EqualsIgnoreCase(x.StationK?.Name?.Trim()) || "окончательное".EqualsIgnoreCase(x.StationK?.Name?.Trim()))
                .OrderByDescending(x => x.Main).ThenBy(x => x.OrderExec).ToArray();
            var summary = rc.Files.FirstOrDefault(x => x.Filename.EqualsIgnoreCase("Сводный результат.txt"));
            string summaryText = null;
            if (summary != null)
            {
                // The summary file is unloaded into the system temp folder, read as text (UTF-8
                // unless a byte order mark says otherwise) and deleted.
                var path = await Hatiko.CurrentProvider.UnloadFileAsync(rc.Isn, summary.FileIsn, Path.GetTempPath(), true);
                summaryText = File.ReadAllText(path);
                File.Delete(path);
            }
            // The signer of the summary is the first final reply after sorting. Only the first
            // signature of the summary file is sent.
            var r = new Resolution_210
            {
                RegNumber = rc.AppealIdNumber,
                ResolutionContent = resol.Note,
                AuthorFullNameAndPosition = author?.Item2,
                ExecutionResults = finals.Select(x =>
                {
                    var e = new ExecutionResultResolution_210
                    {
                        FullNameAndPosition = x.Executor?.Surname,
                        ExecutionResult = null
                    };
                    // Each executor gets its own fact date, but all of them share the card's plan
                    // date as the due date.
                    e.SetExecutorEndDate_DAT(x.FactDate);
                    e.SetExecutorEndDueDate_DAT(rc.PlanDate);
                    return e;
                }).ToList(),
                SummaryResult = new SummaryResult_210
                {
                    SignerFullNameAndPosition = finals.FirstOrDefault()?.Executor?.Surname,
                    Result = summaryText,
                    SignatureResult = summary?.Sigs.FirstOrDefault()?.Content
                }
            };
            r.SetResolDirDat(rc.DocDat);
            // The execution date is the resolution's fact date. Without it, the latest fact date
            // among the final replies is used, and without any, today. For example, replies dated
            // day 3 and day 5 give day 5.
            r.SetResolExeDat(resol.FactDate ?? finals.Where(x => x.FactDate.HasValue).Select(x => x.FactDate.Value).DefaultIfEmpty(DateTime.Today).Max());
            return new CreateResolutionParams(_ss) { Resolution = r };
        }

        /// <summary>
        /// 310: сведения обращения и заявителя из РК.
        /// </summary>
        public async Task<EditOrgParams> Create_310_ParamAsync(OutRcViewModel rc, DpFlatRc flatRc)
        {
            // The applicant is read as for creating an appeal, so the same choice rules and errors
            // of GetApplicantAsync apply.
            var apl = await GetApplicantAsync(rc, flatRc);
            return new EditOrgParams(_ss)
            {
                regNumber = rc.AppealIdNumber,
                appealDetails = await Create_AppealData_For_EditOrgAsync(_ss, rc.Isn, flatRc),
                legalEntityDetails = apl.org,
                individualDetails = apl.ind,
                collectiveAppealUsers = apl.col
            };
        }

        /// <summary>
        /// Перенаправление отмеченным адресатам: организациям по УНП, обособленным подразделениям - по названию
        /// (отдельным запросом). Поручение "СО:" РК даёт автора сопроводительного письма и постановку на контроль.
        /// </summary>
        async Task<bool> RedirectAsync(OutRcViewModel rc, Tuple<string, string> report)
        {
            var rd = await QueriesList.GetResolNoteAndAuthor(rc.Isn);
            // Control is requested when the resolution note contains "со: контроль" or
            // "со:контроль" in any letter case. Without such a resolution, no control is
            // requested.
            var isControl = rd != null && (rd.Item1.ContainsIgnoreCase("со: контроль") || rd.Item1.ContainsIgnoreCase("со:контроль"));
            // The letter author falls back to the card's sender name, and the letter text falls
            // back to the annotation when no transfer text is stored.
            var letter = new TransmittalLetter
            {
                TransmittalLetterPerson = rd?.Item2 ?? rc.SenderName,
                TransmittalLetterText = OutAppealTextLinkRepo.GetText(rc.Isn, TextKind.TransferText) ?? rc.Annotat,
                TransmittalLetterId = rc.Number,
                TransmittalLetterDate = rc.DocDat.ToString("yyyy-MM-dd HH:mm:ss")
            };
            var notify = OutAppealTextLinkRepo.GetText(rc.Isn, TextKind.UvTextForApplicant);
            var files = await GetMarkedFilesToSendAsync<UploadFile>(rc);
            var partly = rc.SoOperation == SoOperationKind.Переадресовать_часть_вопросов_по_обращению;
            var ok = true;
            // Marked addressees are split by IsOsob. Subdivisions are sent by caption through
            // RedirectionToSubOrgAsync and organizations by UNP through RedirectionAsync, so at
            // most two requests go out.
            foreach (var g in rc.Addresses.Where(x => x.MarkToSend).GroupBy(x => x.IsOsob))
            {
                var orgsTo = g.Select(x => g.Key ? x.Caption : x.UNP).ToList();
                var rr = g.Key
                    ? await SoCore.RedirectionToSubOrgAsync(Log, _ss, rc.AppealIdNumber, orgsTo, letter, notify, files, partly, isControl, null, report.Item1, report.Item2)
                    : await SoCore.RedirectionAsync(Log, _ss, rc.AppealIdNumber, orgsTo, letter, notify, files, partly, isControl, null, report.Item1, report.Item2);
                // The call comes before && ok, so the answer of every group is processed even
                // after an earlier group failed. The result is true only if all groups succeed.
                ok = await ProcessAnswer(rr, _ss, rc, g.Select(x => x.Isn).ToList()) && ok;
            }
            // Only when a resolution was found is the card state set here and the card passed with
            // the current time to ReplaceResolNoteForSoControl.
            if (rd != null)
            {
                rc.SentProgress = ok ? SendProgressKind.Accepted : SendProgressKind.error;
                await QueriesList.ReplaceResolNoteForSoControl(rc, DateTime.Now);
            }
            // With no marked addressees, no request is sent and true is returned.
            return ok;
        }

        /// <summary>
        /// Заявитель для создания, загрузки и изменения обращения: организация-корреспондент (кроме писем граждан),
        /// авторы коллективного обращения, автор-организация (статус "so_stat_zay:4") или гражданин.
        /// </summary>
        async Task<(SO_Out_LegalEntityDetailsData org, SO_Out_IndividualDetailsData ind, List<SO_Out_CollectiveAppealUser> col)> GetApplicantAsync(OutRcViewModel rc, DpFlatRc flat)
        {
            // Cards other than citizens' letters always use the organization of the first
            // correspondent. If there is no correspondent, OutVerifyErrorException is thrown.
            if (rc.RcKind != RcType.Письма_граждан)
                return (FillOrgInfoBy((await Hatiko.CurrentProvider.GetRcCorrespsAsync(rc.Isn)).FirstOrDefault()?.Organiz ?? throw new OutVerifyErrorException("Отсутствует корреспондент")), null, null);
            var authors = await Hatiko.CurrentProvider.GetRcAuthorsAsync(rc.Isn);
            // Appeal type 2 sends every author as a member of a collective appeal, each with a
            // name split by Fio.
            if (GetAppealType(flat) == 2)
                return (null, null, authors.Select(x =>
                {
                    var fio = Fio(x);
                    return new SO_Out_CollectiveAppealUser
                    {
                        applicantLastName = fio[0],
                        applicantFirstName = fio[1],
                        applicantMiddleName = fio[2],
                        ApplicantEmail = x.Email,
                        address = AddressHelper.GenerateAddressFoSoByCitizen(x)
                    };
                }).ToList());
            // Otherwise only the first author is used; if there is no author,
            // OutVerifyErrorException is thrown.
            var author = authors.FirstOrDefault() ?? throw new OutVerifyErrorException("Отсутствует корреспондент");
            // The status note must equal "so_stat_zay:4" exactly, with the same letter case.
            if (author.Statuses.Any(x => x.Note == "so_stat_zay:4"))
                return (FillOrgInfoBy(author), null, null);
            var name = Fio(author);
            return (null, new SO_Out_IndividualDetailsData
            {
                IndividualLastName = name[0],
                IndividualFirstName = name[1],
                IndividualMiddleName = name[2],
                Address = AddressHelper.GenerateAddressFoSoByCitizen(author),
                Phone = author.Phone,
                Email = author.Email
            }, null);
        }

        /// <summary>
        /// Splits the signer name at spaces into at most three parts, so everything after the
        /// second word stays in the third part. For example, "A B C D" gives "A", "B", "C D", and
        /// "A" gives "A" followed by two nulls.
        /// </summary>
        static string[] Fio(DpAuthor author)
        {
            var p = (author.SignerName ?? "").Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            return new[] { p.ElementAtOrDefault(0), p.ElementAtOrDefault(1), p.ElementAtOrDefault(2) };
        }

        /// <summary>
        /// Отмеченные файлы РК с первой подписью - для оставления без рассмотрения.
        /// </summary>
        async Task<List<OutReportFile>> GetReportFilesAsync(OutRcViewModel rc)
        {
            // Each marked file is unloaded to a new GUID-named path under AppFolders.PathToTemp.
            // The file is deleted as soon as its OutReportFile has been created from that path.
            var result = new List<OutReportFile>();
            foreach (var f in rc.Files.Where(x => x.MarkToSend))
            {
                var path = await Hatiko.CurrentProvider.UnloadFileV2Async(rc.Isn, f.FileIsn, Path.Combine(AppFolders.PathToTemp, Guid.NewGuid().ToString()));
                // The name is passed without its extension, and the extension separately. Only the
                // first signature of the file is kept.
                result.Add(new OutReportFile(rc.Isn, f.FileIsn, Path.GetFileNameWithoutExtension(f.Filename), f.FileExtension, path, f.Size) { FileSignature = f.Sigs.FirstOrDefault()?.Content });
                File.Delete(path);
            }
            return result;
        }
    }
}
