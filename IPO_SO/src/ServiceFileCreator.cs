/*
 * Builds the plain-text service files written while incoming packages are parsed: one for an
 * appeal with its applicants, details, files and resolutions, one for a response to a request, and
 * one for a request. Each public builder fills a StringBuilder from top to bottom with fixed
 * labels and separator rules. In the appeal builder, values go through the AppendLine helper,
 * which drops any line whose value is null or empty. Codes are turned into names through cached
 * reference lookups, and the raw code is printed when a lookup finds nothing. Signed files get a
 * signer line from GetFioAndSigningTime and, when incoming verification is on in the settings, a
 * check result from VerifyFileAndEds. Only the appeal builder catches exceptions; the other two
 * let them reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IPO_SO_Loggers;
using VeldeLin;
using EdCryptoW.CryptAPI.Avest;
using IPO_SO_Shared;
using EdCryptoW;
using EdExtensions;

namespace IPO_SO
{
    /// <summary>
    /// Класс по формированию служебных файлов
    /// </summary>
    static class ServiceFileCreator
    {
        #region Методы для формирования служебных файлов

        /// <summary>
        /// Формирование служебного файла
        /// </summary>
        /// <param name="sa">Модель обращения из входящего пакета</param>
        /// <param name="inDate">Дата и время поступления обращения в ИПО_СО</param>
        /// <returns>Строка с содержанием обращения</returns>
        public static String GenerateServiceFileContent(SO_Appeal sa, DateTime inDate)
        {
            // The builder is created outside the try, so if any step throws, the text collected up
            // to that point is still returned after the warning.
            StringBuilder result = new StringBuilder();
            try
            {
                // Each trace call logs the current source line number taken from the stack frame,
                // so a failure can be placed between two checkpoints in the log; without debug
                // symbols the reported number is 0.
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                result.AppendLine("Служебный файл сформирован ИПО_СО");
                result.AppendLine("при разборе входящего пакета с обращением");
                result.AppendLine("-------------------------------------------------------");
                result.AppendLine("СВЕДЕНИЯ О РЕКВИЗИТАХ ОБРАЩЕНИЯ");
                // A null AppealDetails yields a bare "№ " on this line.
                result.AppendLine("№ " + sa.AppealDetails?.IdentificationNumber);
                result.AppendLine("-------------------------------------------------------");
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                // The legal-entity, individual and collective blocks are checked independently, so
                // a package carrying more than one of them gets every block present, in this
                // order.
                if (sa.LegalEntityDetails != null)
                {
                    var letd = sa.LegalEntityDetails;
                    result.AppendLine("ЗАЯВИТЕЛЬ - Юридическое лицо");
                    // The helper writes "label: value" only for non-empty values, so a missing УНП
                    // or name leaves no line at all.
                    AppendLine(ref result, "\tУНП", letd.UNP);
                    AppendLine(ref result, "\tНаименование", letd.OrgFullName);
                    if (letd.Address != null)
                    {
                        result.AppendLine($"\tАдрес:");
                        AppendAddress(ref result, letd.Address);
                        // Phone, e-mail and the signer line sit inside the address check, so an
                        // entity without an address shows none of them, and the closing rule is
                        // also skipped.
                        AppendLine(ref result, "\t\tТелефон", letd.Phone);
                        AppendLine(ref result, "\t\tEmail", letd.Email);
                        if (letd.SignAppealPerson != null)
                            AppendLine(ref result, "\t\tОбращение подписано уполномоченным лицом", letd.SignAppealPerson.LastName + " " + letd.SignAppealPerson.FirstName + " " + letd.SignAppealPerson.MiddleName);
                        result.AppendLine("-------------------------------------------------------");
                    }
                }
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                // The individual block uses the same field layout as each collective entry below,
                // without numbering.
                if (sa.IndividualDetails != null)
                {
                    var id = sa.IndividualDetails;
                    // Unlike the legal-entity block, phone, e-mail, status and social category
                    // here are written whether or not an address exists.
                    result.AppendLine($"ЗАЯВИТЕЛЬ: {id.LastName} {id.FirstName} {id.MiddleName}");                    
                    // As in the collective list, an applicant without an address gets no
                    // address block.
                    if (id.Address != null)
                    {
                        result.AppendLine($"\tАдрес:");
                        AppendAddress(ref result, id.Address);
                    }
                    AppendLine(ref result, "\t\tТелефон", id.Phone);
                    AppendLine(ref result, "\t\tEmail", id.Email);
                    // Status always goes through GetCaption; the helper still drops the line if
                    // the caption comes back empty.
                    AppendLine(ref result, "\t\tСтатус физического лица", id.IndividualStatus.GetCaption());
                    if (id.SocialCategory != null)
                    {
                        // The nullable social category is cast to int for the cached lookup; when
                        // no entry matches, the raw code text is printed instead, so code 7 with
                        // no match shows "Социальная категория: 7".
                        var soc = ReSocialGroupTypes_SPR.Instance.FindByCodeUsingCache((int)id.SocialCategory);
                        AppendLine(ref result, "\t\tСоциальная категория", soc?.name ?? id.SocialCategory.ToString());
                    }                        
                    result.AppendLine("-------------------------------------------------------");
                }
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                //Далее следует список заявителей
                if (sa.CollectiveDetails != null)
                {
                    // An empty list writes nothing at all, not even the heading or the closing
                    // rule.
                    if (sa.CollectiveDetails.Count > 0)
                    {
                        result.AppendLine("КОЛЛЕКТИВНОЕ ОБРАЩЕНИЕ");
                        for (int i = 0; i < sa.CollectiveDetails.Count; i++)
                        {
                            SO_IndividualDetailsData id = sa.CollectiveDetails[i];
                            // Numbering starts at 1: the third entry, i = 2, prints "3. ЗАЯВИТЕЛЬ:
                            // ...".
                            result.AppendLine($"{i + 1}. ЗАЯВИТЕЛЬ: {id.LastName} {id.FirstName} {id.MiddleName}");
                            if (id.Address != null)
                            {
                                result.AppendLine($"\tАдрес:");
                                AppendAddress(ref result, id.Address);
                            }
                            AppendLine(ref result, "\t\tТелефон", id.Phone);
                            AppendLine(ref result, "\t\tEmail", id.Email);
                            AppendLine(ref result, "\t\tСтатус физического лица", id.IndividualStatus.GetCaption());
                            if (id.SocialCategory != null)
                            {
                                var soc = ReSocialGroupTypes_SPR.Instance.FindByCodeUsingCache((int)id.SocialCategory);
                                AppendLine(ref result, "\t\tСоциальная категория", soc?.name ?? id.SocialCategory.ToString());
                            }
                        }
                        // A single rule closes the whole collective list, not each applicant.
                        result.AppendLine("-------------------------------------------------------"); 
                    }
                }
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                //Реквизиты обращения
                result.AppendLine("Реквизиты обращения:");
                // From here on AppealDetails is read without a null check, so it must be non-null;
                // a null throws and the catch below ends the build with the text written so far.
                result.AppendLine($"\tРегистрационный номер в СО: {sa.AppealDetails.IdentificationNumber}");
                AppendLine(ref result, "\tДолжность лица, которому направляется обращение", sa.AppealDetails.PersonalReviewMark);
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                // The theme is looked up even without a subtopic, but the theme and subtopic lines
                // are written only inside the subtopic check below.
                var theme = ReThemesOgul_SPR.Instance.FindByCodeUsingCache(sa.AppealDetails.TopicCode);
                if (sa.AppealDetails.SubTopicCode != null)
                {
                    // The subtopic is searched by code within the found theme's own list; if the
                    // theme is unknown or has no such subtopic, subtheme is null and its line is
                    // dropped.
                    var subtheme = theme?.reSubthemesOgul?.FirstOrDefault(x => x.code == sa.AppealDetails.SubTopicCode);
                    AppendLine(ref result, "\tКод темы обращения", theme?.GetNameForServiceFile());
                    AppendLine(ref result, "\tКод подтемы обращения", subtheme?.GetNameForServiceFile());
                }
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                var appstatus = ReRequestsStatus_SPR.Instance.FindByCodeUsingCache(sa.AppealDetails.AppealStatusCode);
                // An unknown status code leaves the status name empty, as for the lookups below.
                result.AppendLine($"\tСтатус обращения: {appstatus?.name}");
                AppendLine(ref result, "\tДата и время подачи обращения", sa.AppealDetails.AppealDate);
                AppendLine(ref result, "\tДата и время поступления обращения в организацию в СО", sa.AppealDetails.AppealOrgDate);
                // DateTime.ToString() with no arguments uses the current culture's short date and
                // long time pattern.
                AppendLine(ref result, "\tДата и время поступления обращения в ИПО_СО", inDate.ToString());
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                // These lines bypass the helper, so the label is written even when the lookup
                // returns null and nothing follows the colon.
                var appAccForm = ReFormTypes_SPR.Instance.FindByCodeUsingCache(sa.AppealDetails.AppealFormOfFeed);
                result.AppendLine($"\tФорма подачи: {appAccForm?.name}");
                var appkind = ReAppealViewTypes_SPR.Instance.FindByCodeUsingCache(sa.AppealDetails.AppealKind);
                result.AppendLine($"\tВид обращения: {appkind?.name}");
                var apptype = ReAppealTypes_SPR.Instance.FindByCodeUsingCache(sa.AppealDetails.AppealType);
                result.AppendLine($"\tТип обращения: {apptype?.name}");
                // Flags are rendered through ToHumanStr and always written, with no empty-value
                // filtering.
                result.AppendLine($"\tИдентичное: {sa.AppealDetails.IdenticalReAppealIndex.ToHumanStr()}");
                result.AppendLine($"\tПовторное: {sa.AppealDetails.ReAppealIndex.ToHumanStr()}");
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                if (sa.AppealDetails.ReReasonTypes != null)
                {
                    var rrt = new List<String>();
                    foreach (var item in sa.AppealDetails.ReReasonTypes)
                    {
                        // Each reason is resolved with FindBy_SOATO and kept as given when not
                        // found; for items A and B where only A resolves to name N, the line reads
                        // "N; B".
                        var crpr = ReReasonTypes_SPR.Instance.FindBy_SOATO(item);
                        rrt.Add(crpr?.name ?? item);
                    }
                    // An empty but non-null list joins to an empty string, which the helper then
                    // skips.
                    AppendLine(ref result, "\tПричины повторного обращения", string.Join("; ", rrt));
                }
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                // Previous registration numbers are joined with ", "; an empty collection likewise
                // produces no line.
                if (sa.AppealDetails.PreviousAppealRegNum != null)
                    AppendLine(ref result, "\tРегистрационные номера предыдущих обращений в СО", string.Join(", ", sa.AppealDetails.PreviousAppealRegNum));
                AppendLine(ref result, "\tСодержание", sa.AppealDetails.AppealContent);
                result.AppendLine($"\tЗаявителей более 30: {sa.AppealDetails.MoreThan30Applicants.ToHumanStr()}");
                result.AppendLine($"\tОтвет по электронному адресу: {sa.AppealDetails.EmailAnswer.ToHumanStr()}");
                result.AppendLine($"\tОтвет по почтовому адресу: {sa.AppealDetails.WrittenAnswer.ToHumanStr()}");
                AppendLine(ref result, "\tКраткое описание обращения", sa.AppealDetails.BriefSummary);
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                // A signature that fails Base64 decoding or certificate parsing throws out of
                // GetFioAndSigningTime and ends the build through the catch.
                if (!string.IsNullOrEmpty(sa.AppealDetails.ApplicantSignature))
                    AppendLine(ref result, "\tЭЦП заявителя", GetFioAndSigningTime(sa.AppealDetails.ApplicantSignature));
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                if (sa.AppealDetails.AppealResponseForm != null)
                {
                    result.AppendLine("\tФорма ответа при исполнении обращения:");

                    // Each response form code is named through the cache or printed as its raw
                    // value, numbered from 1.
                    for (int i = 0; i < sa.AppealDetails.AppealResponseForm.Count; ++i)
                    {
                        var arf = ReAnswerForms_SPR.Instance.FindByCodeUsingCache(sa.AppealDetails.AppealResponseForm[i]);
                        result.AppendLine($"\t\t{i + 1}: {arf?.name ?? sa.AppealDetails.AppealResponseForm[i].ToString()}");
                    }
                }
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                // These values go through the helper as strings, so absent ones, dates included,
                // leave no line.
                AppendLine(ref result, "\tРегистрационный номер в СЭД", sa.AppealDetails.RegistrationNumberSED);
                AppendLine(ref result, "\tДата и время регистрации обращения", sa.AppealDetails.AppealRegistrationDateTime);
                AppendLine(ref result, "\tДата и время отзыва обращения", sa.AppealDetails.AppealWithdrawalDate);
                AppendLine(ref result, "\tСрок исполнения", sa.AppealDetails.ExecutionPeriod);
                AppendLine(ref result, "\tДата исполнения", sa.AppealDetails.ExecutionDate);
                AppendLine(ref result, "\tХод рассмотрения обращения", sa.AppealDetails.AppealConsiderationCourse);
                AppendLine(ref result, "\tРезультат рассмотрения", sa.AppealDetails.AppealConsiderationResult);
                AppendLine(ref result, "\tНомер сформированного дела", sa.AppealDetails.CaseNumber);
                result.AppendLine($"\tОбращение было создано через форму РКК: {sa.AppealDetails.IsCreatedByOrg.ToHumanStr()}");
                AppendLine(ref result, "\tДата направления ответа заявителю", sa.AppealDetails.ResponseSendDate);
                AppendLine(ref result, "\tРегистрационный номер ответа заявителю", sa.AppealDetails.ResponseRegistrationNumber);
                // No guard is needed here: GetFioAndSigningTime returns an empty string for a
                // missing signature, and the helper then skips the line.
                AppendLine(ref result, "\tЭЦП уполномоченного лица, подписавшего ответ", GetFioAndSigningTime(sa.AppealDetails.ResponseSignature));
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                if (sa.AppealDetails.ResponseFiles != null)
                {
                    result.AppendLine("\tФайлы, прикрепленные к ответу заявителю:");
                    for (int i = 0; i < sa.AppealDetails.ResponseFiles.Count; ++i)
                    {
                        var rf = sa.AppealDetails.ResponseFiles[i];
                        // The entry is name plus extension, a space, then signer info, trimmed; an
                        // unsigned file "a" with ".pdf" yields "a.pdf". The verification text
                        // starts with a line break, so any check result sits on its own line below
                        // the entry.
                        var file = (rf.FileName + rf.FileExtension + " " + GetFioAndSigningTime(rf.FileSignature)).Trim();
                        var fileCheck = VerifyFileAndEds(rf.Content, rf.FileSignature);
                        file += fileCheck;
                        result.AppendLine($"\t\t{i + 1}: {file}");
                    }
                }
                AppendLine(ref result, "\tДата отзыва обращения заявителем", sa.AppealDetails.AppealWithdrawalDate);
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                if (sa.AppealDetails.WithdrawFiles != null)
                {
                    result.AppendLine("\t\tФайлы–обоснование отзыва:");
                    for (int i = 0; i < sa.AppealDetails.WithdrawFiles.Count; ++i)
                    {
                        var rf = sa.AppealDetails.WithdrawFiles[i];
                        // Withdrawal files are listed the same way as response files, one
                        // indentation level deeper.
                        var file = (rf.FileName + rf.FileExtension + " " + GetFioAndSigningTime(rf.FileSignature)).Trim();
                        var fileCheck = VerifyFileAndEds(rf.Content, rf.FileSignature);
                        file += fileCheck;
                        result.AppendLine($"\t\t\t{i + 1}: {file}");
                    }
                }
                AppendLine(ref result, "\tДата принятия к сведению обращения", sa.AppealDetails.TakeIntoAccountDate);                
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                // Each letter is numbered from 1 and followed by its own optional file list.
                if (sa.AppealDetails.TransmittalLetters != null)
                {
                    result.AppendLine("\tСопроводительные письма:");
                    for (int i = 0; i < sa.AppealDetails.TransmittalLetters.Count; i++)
                    {
                        SO_TransmittalLetterData sltd = sa.AppealDetails.TransmittalLetters[i];
                        // The sender УНП line is written directly, so it appears even when OrgFrom
                        // is empty.
                        result.AppendLine($"\t\t{i + 1}. УНП организации–отправителя: {sltd.OrgFrom}");
                        AppendLine(ref result, "\t\tНаименование огранизации-отправителя", sltd.OrgFromFullName);
                        AppendLine(ref result, "\t\tПодписал", sltd.TransmittalLetterPerson);
                        AppendLine(ref result, "\t\tЭЦП корреспондента", GetFioAndSigningTime(sltd.Signature));
                        AppendLine(ref result, "\t\tДата отправления сопровод.письма", sltd.TransmittalLetterDate);
                        AppendLine(ref result, "\t\tРег.номер сопровод.письма", sltd.TransmittalLetterId);
                        AppendLine(ref result, "\t\tУНП организации–получателя обращения", sltd.OrgTo);
                        AppendLine(ref result, "\t\tНаименование организации-получателя", sltd.OrgToFullName);
                        AppendLine(ref result, "\t\tТекст сопровод.письма", sltd.TransmittalLetterText);
                        // TransmittalFiles is read without a null check, so each letter must carry
                        // a list, possibly empty; an empty list omits the heading.
                        if (sltd.TransmittalFiles.Count > 0)
                        {
                            result.AppendLine("\tФайлы сопровод.письма:");
                            for (int j = 0; j < sltd.TransmittalFiles.Count; j++)
                            {
                                var it = sltd.TransmittalFiles[j];
                                var file = (it.FileName + it.FileExtension + " " + GetFioAndSigningTime(it.FileSignature)).Trim();
                                var fileCheck = VerifyFileAndEds(it.Content, it.FileSignature);
                                file += fileCheck;
                                // The helper is given the number as its label, so the output
                                // matches the other lists, "\t\t\t1: name". An entry whose text is
                                // entirely empty is left out.
                                AppendLine(ref result, $"\t\t\t{j + 1}", file);
                            }

                        }
                    }
                }
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                //Жалоба подана на:
                if (sa.AppealDetails.ComplaintObject != null)
                {
                    // The heading is written whenever ComplaintObject exists, even if both of its
                    // fields are empty and their lines are dropped.
                    result.AppendLine("\tЖалоба подана на:");
                    AppendLine(ref result, "\t\tФИО должностного лица, на которого поступила жалоба", sa.AppealDetails.ComplaintObject.ComplaintPerson);
                    AppendLine(ref result, "\t\tУНП организации, на которую поступила жалоба", sa.AppealDetails.ComplaintObject.ComplaintOrgUNP);
                }
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                if (sa.AppealDetails.Resolutions != null)
                {
                    // Resolutions are numbered from 1, and the whole block closes with one rule
                    // after the last resolution.
                    result.AppendLine("\tРезолюция(и):");
                    for (int i = 0; i < sa.AppealDetails.Resolutions.Count; ++i)
                    {
                        var res = sa.AppealDetails.Resolutions[i];
                        // Manager and executor are optional: the ?. operators leave blanks, so a
                        // resolution without them still prints the label with an empty name and
                        // position.
                        result.AppendLine($"\t\t{i + 1} Ответственный руководитель: " +
                            $"{res.ResponsibleManager?.ResponsibleManagerLastName} " +
                            $"{res.ResponsibleManager?.ResponsibleManagerFirstName} " +
                            $"{res.ResponsibleManager?.ResponsibleManagerMiddleName}, " +
                            $"должность: {res.ResponsibleManager?.ResponsibleManagerPosition}");
                        result.AppendLine($"\t\t{i + 1} Ответственный исполнитель: " +
                            $"{res.ResponsibleExecutor?.ResponsibleExecutorLastName} " +
                            $"{res.ResponsibleExecutor?.ResponsibleExecutorFirstName} " +
                            $"{res.ResponsibleExecutor?.ResponsibleExecutorMiddleName}, " +
                            $"должность: {res.ResponsibleExecutor?.ResponsibleExecutorPosition}");
                        AppendLine(ref result, "\tСодержание резолюции", res.Сontent);
                        // Executors must be non-null here; an empty list omits the executor
                        // heading and entries.
                        if (res.Executors.Count > 0)
                        {
                            result.AppendLine("\t\tИсполнитель(ли):");
                            for (int j = 0; j < res.Executors.Count; ++j)
                            {
                                var exe = res.Executors[j];
                                result.AppendLine($"\t\t\t{i + 1} Ответственный исполнитель: " +
                                    $"{exe.ExecutorLastName} " +
                                    $"{exe.ExecutorFirstName} " +
                                    $"{exe.ExecutorMiddleName}, " +
                                    $"должность: {exe.ExecutorPosition}");
                                AppendLine(ref result, "\t\t\tСрок исполнения", exe.ExecutorEndDueDate);
                                AppendLine(ref result, "\t\t\tРезультат исполнения", exe.ExecutionResult);
                            }
                        }
                        AppendLine(ref result, "\t\tДата направления резолюции на исполнение", res.ResolutionDirectionDate);
                        AppendLine(ref result, "\t\tДата исполнения резолюции", res.ResolutionExecutionDate);
                        AppendLine(ref result, "\t\tРезультат исполнения", res.ResolutionResult);
                        // Start and end signatures each produce a signer line only when present,
                        // since empty results are skipped.
                        AppendLine(ref result, "\t\tЭЦП руководителя на момент создания резолюции", GetFioAndSigningTime(res.StartSignature));
                        AppendLine(ref result, "\t\tЭЦП руководителя на момент завершения резолюции", GetFioAndSigningTime(res.EndSignature));
                        Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                        if (res.ResolutionFiles != null)
                        {
                            result.AppendLine("\t\tРезолюции:");
                            for (int j = 0; j < res.ResolutionFiles.Count; ++j)
                            {
                                var rf = res.ResolutionFiles[j];
                                var file = (rf.FileName + rf.FileExtension + " " + GetFioAndSigningTime(rf.FileSignature)).Trim();
                                var fileCheck = VerifyFileAndEds(rf.Content, rf.FileSignature);
                                file += fileCheck;
                                result.AppendLine($"\t\t\t{j + 1}: {file}");
                            }
                        }
                        result.AppendLine($"\t\tРезолюция была удалена: {res.IsDeleted.ToHumanStr()}");
                    }
                    result.AppendLine("-------------------------------------------------------");
                }
                Trace__Logger.Instance.Write($"GenerateServiceFileContent line {new System.Diagnostics.StackFrame(0, true).GetFileLineNumber()}", $"GenerateServiceFileContent");
                // Appeal files follow the same name, signer and check pattern as the other file
                // lists.
                if (sa.Files != null)
                {
                    result.AppendLine("\tФайлы обращения:");

                    for (int i = 0; i < sa.Files.Count; ++i)
                    {
                        var fl = sa.Files[i];
                        var file = (fl.FileName + fl.FileExtension + " " + GetFioAndSigningTime(fl.FileSignature)).Trim();
                        var fileCheck = VerifyFileAndEds(fl.Content, fl.FileSignature);
                        file += fileCheck;
                        result.AppendLine($"\t\t{i + 1}: {file}");
                    }

                }
                // FirstOrDefault gives null both for a null ControlReOrgs, through ?., and for an
                // empty list, so the section appears only when a non-null first element exists.
                if (sa.ControlReOrgs?.FirstOrDefault() != null)
                {
                    result.AppendLine("-------------------------------------------------------");
                    result.AppendLine("Поставлено на контроль:");
                    foreach (var crpd in sa.ControlReOrgs)
                    {
                        // Each organisation's completion flag chooses between "снято с контроля"
                        // when true and "на контроле" when false.
                        result.AppendLine($"\t{crpd.FullName}: {(crpd.ReOrgControlCompleteStatus ? "снято с контроля" : "на контроле")}");
                    }
                }
            }
            catch (Exception ex)
            {
                // The warning shows the exception's root message; the method then returns the
                // partial text rather than rethrowing.
                String exmsg = "Создание служебного файла: " + ex.GetRootMessage();
                EdExtensions.EdMessa.ShowWarning("Служебный файл не создан: " + exmsg, "Внимание");
            }
            return result.ToString();
        }

        /// <summary>
        /// Формирование служебного файла для ответа на запрос
        /// </summary>
        /// <param name="zom">Данные из ответа на запрос</param>
        /// <returns>Строка с содержанием ответа на запрос</returns>
        public static String GenerateServiceFileContentForResponse(InZoModel zom)
        {
            // There is no try/catch here: a null sender or contentFiles, or a malformed signature,
            // throws to the caller and no text is returned.
            StringBuilder result = new StringBuilder();
            result.AppendLine("Служебный файл сформирован ИПО_СО");
            result.AppendLine("при разборе входящего ответа на запрос");
            result.AppendLine("-------------------------------------------------------");
            result.AppendLine("СВЕДЕНИЯ О РЕКВИЗИТАХ ОТВЕТА НА ЗАПРОС");
            // Missing string fields print the fallback "не указано" instead of being dropped,
            // unlike the appeal builder's helper.
            result.AppendLine("Обращение №" + (zom.appealRegNumber ?? "не указано"));
            result.AppendLine("-------------------------------------------------------");
            result.AppendLine("ОТВЕТ ИЗ:");
            result.AppendLine((zom.sender.fullNameRus ?? "не указано") + " (УНП: " + (zom.sender.unp ?? "не указано") + ")");
            result.AppendLine("-------------------------------------------------------");
            result.AppendLine($"Идентификатор ответа на запрос: {zom.id}");
            // When requestId is null, ?.ToString() yields null and the fallback applies.
            result.AppendLine("Идентификатор запроса: " + (zom.requestId?.ToString() ?? "не указано"));
            // createDate is interpolated as is, with no fallback.
            result.AppendLine($"Дата формирования ответа: {zom.createDate}");
            result.AppendLine("Содержание ответа: " + (zom.content ?? "не указано"));
            result.AppendLine("ЭЦП(информация о подписанте): " + (zom.signerInfo ?? "не указано"));
            result.AppendLine("-------------------------------------------------------");
            result.AppendLine("ФАЙЛЫ ОТВЕТА НА ЗАПРОС:");
            // An empty file array leaves the section heading with nothing under it.
            if (zom.contentFiles.Length > 0)
            {
                for (int i = 0; i < zom.contentFiles.Length; ++i)
                {
                    var cf = zom.contentFiles[i];
                    var file = (cf.fileName + cf.fileExtension + " " + GetFioAndSigningTime(cf.fileSignature)).Trim();
                    var fileCheck = VerifyFileAndEds(cf.fileContent, cf.fileSignature);
                    file += fileCheck;
                    result.AppendLine($"\t{i + 1}: {file}");
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Формирование служебного файла для запроса
        /// </summary>
        /// <param name="zom">Данные из запроса</param>
        /// <returns>Строка с содержанием запроса</returns>
        public static String GenerateServiceFileContentForRequest(InZoModel zom)
        {
            StringBuilder result = new StringBuilder();
            result.AppendLine("Служебный файл сформирован ИПО_СО");
            result.AppendLine("при разборе входящего пакета с запросом");
            result.AppendLine("-------------------------------------------------------");
            result.AppendLine("СВЕДЕНИЯ О РЕКВИЗИТАХ ЗАПРОСА");
            result.AppendLine("Обращение №" + (zom.appealRegNumber ?? "не указано"));
            result.AppendLine("-------------------------------------------------------");
            result.AppendLine("ЗАПРОС ПОЛУЧЕН ИЗ:");
            result.AppendLine((zom.sender.fullNameRus ?? "не указано") + " (УНП: " + (zom.sender.unp ?? "не указано") + ")");
            result.AppendLine("-------------------------------------------------------");
            result.AppendLine($"Идентификатор запроса: {zom.id}");
            // A request has no response yet, so this line is fixed text.
            result.AppendLine("Идентификатор ответа на запрос: не указано");
            result.AppendLine("ЭЦП(информация о подписанте): " + (zom.signerInfo ?? "не указано"));
            result.AppendLine("-------------------------------------------------------");
            result.AppendLine("ФАЙЛЫ ЗАПРОСА:");
            if (zom.contentFiles.Length > 0)
            {
                for (int i = 0; i < zom.contentFiles.Length; ++i)
                {
                    var cf = zom.contentFiles[i];
                    var file = (cf.fileName + cf.fileExtension + " " + GetFioAndSigningTime(cf.fileSignature)).Trim();
                    var fileCheck = VerifyFileAndEds(cf.fileContent, cf.fileSignature);
                    file += fileCheck;
                    result.AppendLine($"\t{i + 1}: {file}");
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Добавление адреса в служебный файл
        /// </summary>
        /// <param name="sb">Служебный файл</param>
        /// <param name="sadr">Модель адреса из обращения</param>
        private static void AppendAddress(ref StringBuilder sb, SO_Address sadr)
        {
            // Country, locality and street are each looked up only when their code is present.
            // When a lookup fails, the numeric code or the bare СОАТО text is printed instead.
            if (sadr.CountryCode != null)
            {
                var country = ReCountries_SPR.Instance.FindByCodeUsingCache((int)sadr.CountryCode);
                if (country != null)
                    AppendLine(ref sb, "\t\tСтрана", country.name);
                else
                    AppendLine(ref sb, "\t\tСтрана", ((int)sadr.CountryCode).ToString());
            }
            if (!string.IsNullOrEmpty(sadr.AdministrativeTerritoryCode))
            {
                var at = ReAdministrativeTerritories_SPR.Instance.FindBy_SOATO(sadr.AdministrativeTerritoryCode);
                // The line is the short locality-type name, a space, the name and the code; Trim
                // drops the leading space when the type is unknown, so name X with code 123 reads
                // "X (СОАТО: 123)".
                if (at != null)
                    AppendLine(ref sb, "\t\tНаселённый пункт", (at.GetReLocalityType()?.nameShort + " " + at.name + " (СОАТО: " + sadr.AdministrativeTerritoryCode + ")").Trim());
                else
                    AppendLine(ref sb, "\t\tНаселённый пункт", "СОАТО: " + sadr.AdministrativeTerritoryCode);
            }
            if (sadr.StreetCode != null)
            {
                var strt = ReAddresses_SPR.Instance.FindByCodeUsingCache((int)sadr.StreetCode);
                if (strt != null)
                    AppendLine(ref sb, "\t\tУлица", strt.name);
                else
                    AppendLine(ref sb, "\t\tУлица", ((int)sadr.StreetCode).ToString());
            }
            // House, office, postal index and note are written only when non-empty.
            AppendLine(ref sb, "\t\tНомер дома", sadr.House);
            AppendLine(ref sb, "\t\tНомер квартиры/офиса", sadr.Office);
            AppendLine(ref sb, "\t\tПочтовый индекс", sadr.PostIndex);
            AppendLine(ref sb, "\t\tПримечание к адресу", sadr.Notice);
        }

        /// <summary>
        /// Выделение информации о подписанте из строки сертификата
        /// </summary>
        /// <param name="sig">Строка сертификата в формате Base64</param>
        /// <returns>ФИО и время подписи</returns>
        private static String GetFioAndSigningTime(String sig)
        {
            // Empty input returns an empty string. Callers either pass it to the helper or
            // concatenate and trim it, so unsigned items leave no signer text.
            if (string.IsNullOrEmpty(sig)) return string.Empty;
            // Convert.FromBase64String throws FormatException for malformed input, and nothing in
            // this method catches it.
            var bSig = Convert.FromBase64String(sig);
            // The same decoded bytes feed both StdCert for the holder name and
            // SignDateTimeExtractor for the signing time.
            var x509cert = new StdCert(bSig);
            var sds = SignDateTimeExtractor.GetSignDateTime(bSig);
            var result = $"Подписант: ФИО - {x509cert.HolderName}, Дата/время подписи - {sds}";
            return result;
        }

        /// <summary>
        /// Добавление строки служебного файла
        /// </summary>
        /// <param name="sb">Служебный файл</param>
        /// <param name="paramName">Название параметра</param>
        /// <param name="paramValue">Значение параметра</param>
        private static void AppendLine(ref StringBuilder sb, String paramName, String paramValue)
        {
            // A null or empty value writes nothing, label included; otherwise ("\tУНП", "100")
            // gives "\tУНП: 100" and a newline. The sb parameter is never reassigned, so every
            // append lands in the caller's builder.
            if (!string.IsNullOrEmpty(paramValue)) sb.AppendLine(paramName + ": " + paramValue);
        }

        /// <summary>
        /// Проверка файла и ЭЦП на то, что она ею подписано
        /// </summary>
        /// <param name="fileContent">Содержание файла в формате Base64</param>
        /// <param name="sigContent">Содержание ЭЦП в формате Base64</param>
        private static String VerifyFileAndEds(String fileContent, String sigContent)
        {
            string result = string.Empty;
            // Verification runs only when EDS_VerifyIncoming is on in the main settings and a
            // signature is present; otherwise the empty result adds nothing to the file entry.
            if (AppSettingsHelper.Main.EDS_VerifyIncoming && !string.IsNullOrEmpty(sigContent))
            {
                var data = Convert.FromBase64String(fileContent);
                // The verifier takes a file path, so the decoded content is written to a file
                // created by Path.GetTempFileName. Decoding and writing happen before the try, so
                // their exceptions propagate instead of becoming result text.
                var tmpFile = System.IO.Path.GetTempFileName();
                System.IO.File.WriteAllBytes(tmpFile, data);
                try
                {
                    // Any exception from the verifier becomes the result text, so one bad
                    // signature does not stop the listing; the finally block removes the temporary
                    // file in both cases.
                    var avcm = AvVerifier.AvVerifyEdsAsBase64(tmpFile, sigContent);
                    // The leading \r\n puts the check result on a new line under the file entry in
                    // the service file.
                    result = $"\r\nРезультат проверки: {avcm.Text}";
                }
                catch (Exception ex) { result = $"\r\nРезультат проверки: {ex.GetRootMessage()}"; }
                finally { System.IO.File.Delete(tmpFile); }
            }
            return result;
        }
        #endregion

    }
}
