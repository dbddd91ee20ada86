/*
 * Builds outgoing appeals for the remote appeal service from registration cards and records what
 * was sent. The usual path is that ReplaceIsnIfNeeded may point the card at a linked card, and
 * GetMarkedFilesToSendAsync unloads the marked attachments and picks their signatures. The static
 * Create_AppealData_* builders assemble the payload from the card's rubrics. After the request,
 * ProcessAnswer turns the RequestResult into card attribute updates, addressee notes and a
 * database record. SaveInfoInDb writes that record, including the files that
 * GetMarkedFilesToSendAsync left in the shared _lastSendedFilesToSaveInDB list, so the file step
 * has to run before the save for attachments to be recorded.
 */
using EdCryptoW.CryptAPI.Avest;
using EdDelo;
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Picks;
using IPO_SO_Shared;
using VeldeLin;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace IPO_SO
{
    /// <summary>
    /// Holds the shared state and helpers that concrete senders use. The appeal kind and type and
    /// the stored organisation settings are read when a send is recorded and when appeal statuses
    /// are looked up.
    /// </summary>
    abstract class AppealSenderBase
    {
        /// <summary>
        /// Filled by GetMarkedFilesToSendAsync and read by SaveInfoInDb. It is cleared only at the
        /// start of GetMarkedFilesToSendAsync, so a save attaches whatever the most recent file
        /// collection left in it.
        /// </summary>
        protected List<DB_OutFile> _lastSendedFilesToSaveInDB;
        /// <summary>
        /// When this or apType is null, SaveInfoInDb leaves the matching AppealKind or AppealType
        /// column of the saved appeal unset.
        /// </summary>
        protected ReAppealViewTypes_ITEM apKind { get; set; }
        protected ReAppealTypes_ITEM apType { get; set; }
        /// <summary>
        /// Passed to AppealsDownloader.GetAppealStatusCodeAsync inside SaveInfoInDb to fetch the
        /// current remote status of the appeal.
        /// </summary>
        protected MyOrgStoredSettings _ss { get; }

        // --

        protected AppealSenderBase(MyOrgStoredSettings ss)
        {
            _ss = ss;
            // The list starts empty, so SaveInfoInDb attaches no files until
            // GetMarkedFilesToSendAsync has run at least once.
            _lastSendedFilesToSaveInDB = new List<DB_OutFile>();
        }

        // --

        protected async Task<int> SaveInfoInDb(int isn, RequestResult rr, string idn, OutRcViewModel outRC, SoStatusInIpo? soStatusInIPO, List<int> adrsIsns = null)
        {
            // Stays 0 unless every save and the commit succeed, so 0 means either no request
            // result or a failed, rolled-back save.
            var result = 0;

            // A null request result means nothing was exchanged, so nothing is written and 0 is
            // returned.
            if (rr == null)
                return result;

            Sender_Logger.Instance.Write("Выполнение SaveInfoInDb", Consts.MethodName());

            using (var db = DCC.Get())
            {
                // All three SaveChanges calls below run inside this one transaction. A failure in
                // any of them rolls back the request pair, the appeal, its files and its
                // addressees together.
                using (var tr = db.Database.BeginTransaction())
                {
                    try
                    {
                        //-
                        var ur1Data = db.CreateInContext<DB_UserRequestData>();
                        // Two user-request rows are stored: ur1 carries the request body and
                        // request date, and ur2 carries the response body and reply date. Both are
                        // encoded as UTF-8 bytes.
                        var ur2Data = db.CreateInContext<DB_UserRequestData>();
                        ur1Data.DATA = Encoding.UTF8.GetBytes(rr.RequestContent);
                        ur2Data.DATA = Encoding.UTF8.GetBytes(rr.ResponseContent);
                        //-
                        var ur1 = db.CreateInContext<DB_UserRequest>();
                        ur1.FillRequestedData(DatabaseLogic.CurrentUser.Login, rr.RequestUrl, rr.StatusCode);
                        var ur2 = db.CreateInContext<DB_UserRequest>();
                        ur2.FillRequestedData(DatabaseLogic.CurrentUser.Login, rr.RequestUrl, rr.StatusCode);
                        //-
                        ur1.REQUEST_DATA = ur1Data;
                        ur2.REQUEST_DATA = ur2Data;
                        //-
                        ur1.ServiceTag = Guid.NewGuid();
                        ur2.ServiceTag = Guid.NewGuid();
                        // ur2 is tied to ur1 through its ParentTag, which equals ur1's new
                        // ServiceTag GUID. That link is how a response row can be found from its
                        // request row.
                        ur2.ParentTag = ur1.ServiceTag;
                        //-
                        ur1.REQUEST_DATE = rr.RequestDate;
                        // Only the request date goes on ur1 and only the reply date goes on ur2,
                        // matching which body each row holds.
                        ur2.REPLY_DATE = rr.ResponseDate;
                        //-
                        await db.SaveChangesCustomAsync(Sender_Logger.Instance, Consts.MethodName());
                        //-
                        var outAppelToSave = db.CreateInContext<DB_OutAppeal>();
                        // The appeal row is filled after the first save, so the request rows
                        // already exist when outAppelToSave.UserRequest is pointed at ur1 below.
                        outAppelToSave.OUT_APPEAL_DATE = DateTime.Now;
                        outAppelToSave.APPEAL_CONTENT = outRC.Annotat;
                        // The remote status is fetched again here. When one comes back, the status
                        // repository is updated with it together with the soStatusInIPO passed by
                        // the caller, before the local row is filled.
                        var aplStatusRaw = await AppealsDownloader.GetAppealStatusCodeAsync(_ss, idn);
                        if (aplStatusRaw.HasValue) AppealsStatusesRepo.SetStatuses(idn, aplStatusRaw.Value, soStatusInIPO);
                        // A null soStatusInIPO leaves StatusIpo at its default. ProcessAnswer
                        // passes null on a successful reply and the converted status on a failed
                        // one.
                        if (soStatusInIPO.HasValue) outAppelToSave.StatusIpo = soStatusInIPO.Value;
                        outAppelToSave.Sender = outRC.SenderName;
                        if (this.apKind != null) outAppelToSave.AppealKind = this.apKind.code;
                        if (this.apType != null) outAppelToSave.AppealType = this.apType.code;
                        outAppelToSave.IdentificationNumber = idn;
                        outAppelToSave.RkKind = outRC.RcKind;
                        outAppelToSave.SoOperation = outRC.SoOperation;
                        outAppelToSave.SedIsn = isn;
                        outAppelToSave.SedRegDate = outRC.DocDat;
                        outAppelToSave.SedRegNumber = outRC.Number;
                        // Any HTTP status other than 200 OK marks the stored appeal as an error.
                        // The request is still recorded in full.
                        outAppelToSave.IsError = rr.StatusCode != HttpStatusCode.OK;
                        outAppelToSave.IsControl = outRC.IsControl;
                        outAppelToSave.SentDetails = rr.SoText;
                        outAppelToSave.SentDate = rr.RequestDate;
                        outAppelToSave.UserRequest = ur1;
                        outAppelToSave.ReportText = outRC.ReportTxtToSend;
                        outAppelToSave.ReportSig = outRC.ReportSigToSend;
                        //-
                        if (_lastSendedFilesToSaveInDB.Count > 0)
                        {
                            // Each DB_OutFile built during file collection is added to the
                            // out-files table and linked to this appeal. An empty list simply
                            // records an appeal without attachments.
                            foreach (var of in _lastSendedFilesToSaveInDB)
                            {
                                db.Table_Out_Files.Add(of);
                                outAppelToSave.Files.Add(of);
                            }
                        }
                        //--
                        await db.SaveChangesCustomAsync(Sender_Logger.Instance, Consts.MethodName());
                        //--
                        var adrs = adrsIsns == null
                            ? outRC.Addresses
                            : outRC.Addresses.Where(x => adrsIsns.Contains(x.Isn)).ToList();
                        // With adrsIsns null, every addressee of the card is recorded. Otherwise
                        // only those whose Isn is in the list are recorded. For example, addresses
                        // with Isn 10, 11 and 12 and adrsIsns [11] give a single DB_Adresat row.
                        foreach (var adr in adrs)
                        {
                            var adrToSave = db.CreateInContext<DB_Adresat>();
                            adrToSave.OutAppeal = outAppelToSave;
                            adrToSave.ISN_REF_SEND = adr.Isn;
                            adrToSave.AdrCaption = adr.Caption;
                            adrToSave.AdrUnp = adr.UNP;
                            adrToSave.IsOrg = adr.IsOrg;
                        }
                        //--
                        await db.SaveChangesCustomAsync(Sender_Logger.Instance, Consts.MethodName());
                        // Commit happens only after the third save, so the addressee rows and the
                        // appeal become visible together.
                        tr.Commit();
                        // The appeal id was assigned by the second save and is the value callers
                        // receive on success.
                        result = outAppelToSave.Id;
                    }
                    catch (Exception ex)
                    {
                        // On any exception the whole transaction is undone, the error is logged
                        // and shown to the user, and result stays 0 instead of the exception
                        // propagating.
                        tr.Rollback();
                        Sender_Logger.Instance.Write(ex, Consts.MethodName());
                        EdMessa.ShowError(ex, "Ошибка");
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Unloads each file marked for sending and decides which of its signatures go with it.
        /// Each file becomes a T through FillBy, and a DB_OutFile is queued for SaveInfoInDb. A
        /// file that fails signature verification, or has signatures but none usable, stops the
        /// whole collection with an exception. If that happens, _lastSendedFilesToSaveInDB keeps
        /// the entries for files processed before the failure.
        /// </summary>
        protected async Task<T[]> GetMarkedFilesToSendAsync<T>(OutRcViewModel rcToSend, string[] excludeNames = null) where T : ISoFile, new()
        {
            var result = new List<T>();

            // The full file list of the card is fetched once up front, so each marked file can be
            // matched against it by FileIsn inside the loop.
            Sender_Logger.Instance.Write("Получение файлов для отправки...", Consts.MethodName());
            //чтобы знать расположение файлов в РК, получим всю инфу о файлах
            var filesInDelo = await Hatiko.CurrentProvider.GetFileListAsync(rcToSend.Isn, true);
            //

            _lastSendedFilesToSaveInDB.Clear();

            // Files that are not marked are skipped before their signatures are touched, so their
            // SO_ReadyToSend flags keep whatever values they had.
            foreach (var file in rcToSend.Files)
            {
                // добавляем метку о статусе каждого файла
                if (!file.MarkToSend)
                    continue;

                // Every signature of a marked file starts as not ready. Only the ones chosen
                // further down are set back to true, and an excluded file keeps all of its
                // signatures at false.
                foreach (var fs in file.Sigs)
                    fs.SO_ReadyToSend = false;

                // excludeNames is compared with the exact file name. A null array excludes
                // nothing.
                if (excludeNames != null)
                    if (excludeNames.Contains(file.Filename))
                        continue;

                // First throws if the marked file is not in the card's file list, which ends the
                // collection for all files.
                var rcFile = filesInDelo.First(x => x.Isn == file.FileIsn);

                // Each file is unloaded into its own new GUID-named folder under the temp path, so
                // files with the same name cannot overwrite each other.
                var dir = Path.Combine(AppFolders.PathToTemp, Guid.NewGuid().ToString());

                Sender_Logger.Instance.Write(string.Format("UnloadFileAsync rcIsn:{0} fileIsn:{1} size:{2}", rcToSend.Isn,
                    file.FileIsn, file.Size), Consts.MethodName());

                // важно, что вложения (инфо про них) выводится в порядке добавления ЭЦП к файлу

                var completePath = await Hatiko.CurrentProvider.UnloadFileV2Async(rcToSend.Isn, file.FileIsn, dir);

                // проверка и предварительный отбор ЭЦП (есть ли все? отмеченные?)

                List<RkFileSign> filteredByKind = null; 
                // Stays empty when the file has no signatures or signature sending is denied in
                // settings. In that case no signature is marked ready, but the file is still sent.
                var reallySentEds = new List<RkFileSign>();

                // Signatures are chosen only when the file has them and the settings allow sending
                // them. The selection is by kind, then optional verification, then marking the
                // matching signatures ready.
                if (file.GotEds && !AppSettingsHelper.Main.EDS_DenySendSigns)
                {
                    //sign куда класть после фильтра
                    //если чекбокс отмечен
                    if (AppSettingsHelper.Main.EDS_SendOnlyExactEdsKind)
                    {
                        // With exact-kind sending on and the configured kind equal to 3,
                        // signatures of kind 0 are kept as well as kind 3. For example, kinds [0,
                        // 2, 3] keep 0 and 3, a configured kind of 2 keeps only 2, and with
                        // exact-kind sending off all three are kept.
                        if (AppSettingsHelper.Main.EDS_OutSignKindIsn == 3)
                        {
                            //очищаем от вложенных отсоединенных подписей
                            filteredByKind =
                                file.Sigs.Where(x => x.SignKindIsn == 0
                                                     || x.SignKindIsn == 3)
                                    .ToList();
                        }
                        else
                        {
                            //выбираем только точно определенное
                            filteredByKind =
                                file.Sigs.Where(x => x.SignKindIsn == AppSettingsHelper.Main.EDS_OutSignKindIsn)
                                    .ToList();
                        }
                    }
                    else
                    {
                        // With exact-kind sending off, every signature of the file goes on to
                        // verification or straight to sending.
                        filteredByKind = file.Sigs.ToList();
                    }

                    //поведение описано в инструкции (до 26.01.17)
                    if (AppSettingsHelper.Main.EDS_VerifyOutgoing)
                    {
                        // Each remaining signature is checked against the unloaded file content.
                        // The first one that fails verification aborts the collection with the
                        // file name and the verifier's text.
                        foreach (var eds in filteredByKind)
                        {
                            var vrfResult = AvVerifier.AvVerifyEdsAsBase64(completePath, eds.Content);

                            if (!vrfResult.IsHaveErrors)
                            {
                                reallySentEds.Add(eds);
                            }
                            else
                            {
                                throw new Exception(file.Filename + ": " + vrfResult.Text);
                            }
                        }
                    }
                    else
                    {
                        // Without verification, every signature that passed the kind filter counts
                        // as sent.
                        reallySentEds = filteredByKind;
                    }

                    // Signatures are matched by Isn, so the flags are set on the file's own
                    // signature objects, which FillBy receives below.
                    foreach (var fs1 in file.Sigs)
                    {
                        foreach (var fs2 in reallySentEds)
                        {
                            {
                                if (fs1.Isn == fs2.Isn)
                                    fs1.SO_ReadyToSend = true;
                            }
                        }
                    }

                    //проверка пройдена:

                    if (file.Sigs.Length > 0 && file.Sigs.All(x => x.SO_ReadyToSend == false))
                    {
                        // A file that has signatures but none left after filtering and
                        // verification is removed from disk. The card's progress is set to total
                        // error and locked before the exception is thrown.
                        File.Delete(completePath);

                        rcToSend.SentProgress = SendProgressKind.TOTAL_ERROR;
                        rcToSend.ProgressLocked = true;

                        throw new Exception(file.Filename + ": не найдена ЭЦП для отправки");
                    }
                }

                // проверка пройдена:

                //-- собственно, создаем структуру файла для отправки
                var resultFile = new T();
                resultFile.FillBy(file.Filename, file.FileExtension, completePath, file.GotEds, file.Sigs);
                // The unloaded file is deleted right after FillBy, so anything T needs from
                // completePath has to be taken during FillBy. The DB_OutFile queued next uses
                // resultFile.Signer, so it depends on what FillBy set.
                result.Add(resultFile);

                // -- удаляем лишние файлы и папки, чтобы очистить пространство под следующие файлы для отправки
                File.Delete(completePath);

                //пишем инфу о вложениях, которую сохраним в БД
                _lastSendedFilesToSaveInDB.Add(new DB_OutFile(rcToSend.Isn, file.FileIsn, file.Filename,
                    file.Size, resultFile.Signer, 1));
            }

            //
            Sender_Logger.Instance.Write(string.Format("Получение файлов для отправки OK ({0})", result.Count),
                Consts.MethodName());
            //

            return result.ToArray();
        }

        protected void AddToLastSended(List<OutReportFile> files)
        {
        }

        /// <summary>
        /// For deny and close-with-response operations, the card's Isn may be switched to the card
        /// at the end of its reference links. The switch happens only when that linked card is not
        /// an out-file card, carries a "sooperation" property and has its "soappealstatusipo"
        /// property parsed as Denied. The two branches check the same conditions. Only one of them
        /// can run, because SoOperation is not changed here.
        /// </summary>
        protected async Task ReplaceIsnIfNeeded(OutRcViewModel rcToSend)
        {
            Sender_Logger.Instance.Write("Подмена isn для " + rcToSend.SoOperation + "...", Consts.MethodName());

            // Отказ
            if (rcToSend.SoOperation == SoOperationKind.DENY)
            {
                // Starting with an empty array lets a failed link lookup, which is only logged,
                // fall through as "no links" and leave the Isn unchanged.
                DpRefLink[] sourceLinks = new DpRefLink[] { };
                try
                {
                    sourceLinks = await Hatiko.CurrentProvider.GetRefLinksAsync(rcToSend.Isn);
                }
                catch (Exception ex)
                {
                    Sender_Logger.Instance.Write("Поиск связок: " + ex.GetRootMessage(), Consts.MethodName());
                }
                //
                Sender_Logger.Instance.Write("step n11 282", Consts.MethodName());
                // Only the last link returned is considered. With no links, or when the lookup
                // failed, no substitution happens.
                var lastLink = sourceLinks.LastOrDefault();
                if (lastLink != null)
                {
                    Sender_Logger.Instance.Write("step n11 286", Consts.MethodName());
                    var lastRc = lastLink.RcLink;
                    if (lastRc != null)
                    {
                        Sender_Logger.Instance.Write("step n11 290", Consts.MethodName());
                        // The "sooperation" key is what qualifies the linked card, while the
                        // status is read from the separate "soappealstatusipo" property.
                        if (lastRc.Kind != RcType.OutFile && lastRc.AddProps.ContainsKey("sooperation"))
                        {
                            Sender_Logger.Instance.Write("step n11 292", Consts.MethodName());
                            var statusInSoStr = Convert.ToString(lastRc.AddProps["soappealstatusipo"]);
                            Sender_Logger.Instance.Write("step n11 294", Consts.MethodName());
                            var statusInSo = statusInSoStr.Parse();
                            Sender_Logger.Instance.Write("step n11 297", Consts.MethodName());
                            if (statusInSo.HasValue && statusInSo.Value == SoStatusCode.Denied)
                            {
                                Sender_Logger.Instance.Write("step n11 300", Consts.MethodName());
                                // From here on every later step that uses rcToSend.Isn works on
                                // the linked card, because the view model is changed in place.
                                rcToSend.Isn = lastRc.Isn;
                                Sender_Logger.Instance.Write("step n11 302", Consts.MethodName());
                                Sender_Logger.Instance.Write("Подмена isn OK", Consts.MethodName());
                            }
                        }
                    }
                }
            }

            // Закрыть с ответом
            if (rcToSend.SoOperation == SoOperationKind.CLOSE_WITH_RESPONSE)
            {
                // Same rule as the deny branch: the last link, not an out-file card, a
                // "sooperation" property, and a Denied status parsed from "soappealstatusipo".
                Sender_Logger.Instance.Write("Подмена isn для " + rcToSend.SoOperation, Consts.MethodName());
                DpRefLink[] sourceLinks = new DpRefLink[] { };
                try
                {
                    sourceLinks = await Hatiko.CurrentProvider.GetRefLinksAsync(rcToSend.Isn);
                }
                catch (Exception ex)
                {
                    Sender_Logger.Instance.Write("Поиск связок: " + ex.GetRootMessage(), Consts.MethodName());
                }
                //
                Sender_Logger.Instance.Write("step n33 318", Consts.MethodName());
                var lastLink = sourceLinks.LastOrDefault();
                if (lastLink != null)
                {
                    Sender_Logger.Instance.Write("step n33 322", Consts.MethodName());
                    var lastRc = lastLink.RcLink;
                    Sender_Logger.Instance.Write("step n33 324", Consts.MethodName());
                    if (lastRc != null)
                    {
                        if (lastRc.Kind != RcType.OutFile && lastRc.AddProps.ContainsKey("sooperation"))
                        {
                            Sender_Logger.Instance.Write("step n33 330", Consts.MethodName());
                            var statusInSoStr = Convert.ToString(lastRc.AddProps["soappealstatusipo"]);
                            Sender_Logger.Instance.Write("step n33 331", Consts.MethodName());
                            var statusInSo = statusInSoStr.Parse();
                            Sender_Logger.Instance.Write("step n33 333", Consts.MethodName());
                            if (statusInSo.HasValue && statusInSo.Value == SoStatusCode.Denied)
                            {
                                Sender_Logger.Instance.Write("step n33 336", Consts.MethodName());
                                // The close-with-response operation also continues on the linked
                                // card whose status is Denied.
                                rcToSend.Isn = lastRc.Isn;
                                Sender_Logger.Instance.Write("Подмена isn OK", Consts.MethodName());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The collective flag is checked first, so a card that is both collective and anonymous
        /// gets 2. Only a non-collective anonymous card gets 3, and every other card gets 1.
        /// </summary>
        internal static int GetAppealType(DpFlatRc frk)
        {
            //типов обращений - три; по телефону и андами - признак анонимности
            if (frk.IsCollective)
                return 2; // AppealTypes.COLLECTIVE;
            if (!frk.IsCollective && frk.IsAnonim)
                return 3; // AppealTypes.ANONIMOUS;
            return 1; // AppealTypes.PERSONAL;
        }

        /// <summary>
        /// Builds legal-entity details from a correspondent organisation. A separate subdivision is
        /// identified by its name appearing in the sub-organisation directory and is sent with its
        /// full name and no UNP. Any other organisation has to carry a UNP in the correct format,
        /// or an OutVerifyErrorException stops the send.
        /// </summary>
        protected SO_Out_LegalEntityDetailsData FillOrgInfoBy(Organiz_CL org)
        {
            var result = new SO_Out_LegalEntityDetailsData();
            result.Email = org.Email.EmptyToNull();
            // The phone comes from the first representative that has a non-empty phone. With no
            // such representative, Phone stays null.
            result.Phone = org.Representatives.FirstOrDefault(x => !string.IsNullOrEmpty(x.Phone))?.Phone?.EmptyToNull();

            var subOrgsDict = ReSubOrgs_SPR.Instance.GetAll();
            // The directory match on the full name ignores case. Any other difference in the name
            // makes the organisation count as a regular one that needs a UNP.
            var isSubOrg = subOrgsDict.Any(x => x.SubOrgFullName.EqualsIgnoreCase(org.Name));

            // Если это обособленное подразделение проверяем НАЗВАНИЕ обособленного подразделения в справочнику ОП
            if (isSubOrg)
                result.OrgFullName = org.Name;
            else
            {
                // A missing UNP and a badly formatted one are reported as separate errors, and
                // both name the correspondent so the user can find it.
                result.UNP = org.UNP;

                if (string.IsNullOrEmpty(result.UNP))
                    throw new OutVerifyErrorException("У корреспондента '" + org.Name + "' не задан УНП");

                if (!result.UNP.IsCorrectUnp())
                    throw new OutVerifyErrorException("УНП '" + org.UNP + "' корреспондента '" + org.Name +
                                                      "' не соответствует формату");
            }

            // The address is filled for both branches, after the UNP checks have passed.
            result.Address = AddressHelper.GenerateAddressFoSoByOrg(org);

            return result;
        }

        /// <summary>
        /// Same rules as the organisation overload, but for an author record. A separate
        /// subdivision is recognised by its Category text instead of a directory lookup. Email and
        /// phone are null-tolerant and turn empty strings into null.
        /// </summary>
        protected SO_Out_LegalEntityDetailsData FillOrgInfoBy(DpAuthor citizen)
        {
            var result = new SO_Out_LegalEntityDetailsData();
            result.Email = citizen.Email?.EmptyToNull();
            result.Phone = citizen.Phone?.EmptyToNull();

            //
            var isSubOrg = (citizen.Category?.ToLower() == "Обособленное подразделение".ToLower());
            //

            //Если это обособленное подразделение
            if (isSubOrg)
            {
                // Category is compared with "Обособленное подразделение" after lower-casing both
                // sides. A null Category makes the comparison false, so such an author goes
                // through the UNP checks. For a subdivision, SignerFIO is used as the full name.
                result.OrgFullName = citizen.SignerFIO;
            }
            else
            {
                // An empty UNP becomes null first, so both an absent and an empty UNP hit the "not
                // set" error below.
                result.UNP = citizen.UNP?.EmptyToNull();

                if (string.IsNullOrEmpty(result.UNP))
                    throw new OutVerifyErrorException("У корреспондента '" + citizen.SignerFIO + "' не задан УНП");

                if (!result.UNP.IsCorrectUnp())
                    throw new OutVerifyErrorException("УНП '" + citizen.UNP + "' корреспондента '" +
                                                      citizen.SignerFIO + "' не соответствует формату");
            }

            result.Address = AddressHelper.GenerateAddressFoSoByCit(citizen);

            return result;
        }

        /// <summary>
        /// Assembles the payload for an unload operation from the card's rubrics and flat card
        /// data. A card with a fact date is treated as finished and gets an execution date,
        /// response forms and a case number. Otherwise those are left null.
        /// </summary>
        internal static async Task<SO_Out_AppealData_UnloadAppeal> Create_AppealData_UnloadAppealAsync(
            MyOrgStoredSettings ss, int rcIsn, DpFlatRc flatRc)
        {
            var rubrics = await Hatiko.CurrentProvider.GetRubricsAsync(rcIsn);

            var result = new SO_Out_AppealData_UnloadAppeal();

            string tema, podtema;
            // Topic and subtopic codes are both derived from the same rubric list through out
            // parameters.
            DataExtractorToSend.GetTopicAndSubTopic(rubrics, out tema, out podtema);
            result.topicCode = tema;
            result.subTopicCode = podtema;

            // The card's collective and anonymous flags give 1, 2 or 3 through GetAppealType.
            result.appealType = GetAppealType(flatRc);
            result.appealFormOfFeed = DataExtractorToSend.Get_FormaPodachiObraschenia(rubrics, true);

            result.appealKind = DataExtractorToSend.GetAppealKindByRubric(rubrics);
            //-
            if (flatRc.FactDate != null)
            {
                // The execution date is sent as text in "yyyy-MM-dd HH:mm:ss" format with a
                // 24-hour clock.
                result.executionDate = flatRc.FactDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                //
                var arf = DataExtractorToSend.GetFormOfAnswerToCheck(rubrics);
                result.appealResponseForm = arf.ToList();
                //пишем в результат номер дела, если собираемся закрывать
                result.caseNumber = await DataExtractorToSend.GetCaseNumAsync(flatRc.Isn);
            }
            else
            {
                // An unfinished card explicitly clears both the execution date and the completion
                // status.
                result.executionDate = null;
                result.CompleteStatusId = null;
            }

            // Without a planned date, the execution period falls back to 15 days from the current
            // local time.
            result.SetExecutionPeriod(flatRc.PlanDate != null ? flatRc.PlanDate.GetValueOrDefault() : DateTime.Now.AddDays(15));

            result.registrationNumberSED = flatRc.RegNumber;
            result.appealContent = flatRc.Contents;

            return result;
        }

        /// <summary>
        /// Same shape as the unload payload, plus one more step. When the appeal was filed in a
        /// form coded 1 or 6 on an incoming card, the reception person is resolved. The first
        /// person on the card is looked up in the local mapping table for the current organisation.
        /// If no mapping exists, the person is created on the remote service and a mapping row is
        /// saved.
        /// </summary>
        internal static async Task<SO_Out_AppealData_CreateOrg> Create_AppealData_ForCreateOrgAsync(
            MyOrgStoredSettings ss, int rcIsn, DpFlatRc flatRc)
        {
            var rubrics = await Hatiko.CurrentProvider.GetRubricsAsync(rcIsn);

            var result = new SO_Out_AppealData_CreateOrg();

            string tema, podtema;
            DataExtractorToSend.GetTopicAndSubTopic(rubrics, out tema, out podtema);
            result.topicCode = tema;
            result.subTopicCode = podtema;

            result.appealType = GetAppealType(flatRc);
            result.appealFormOfFeed = DataExtractorToSend.Get_FormaPodachiObraschenia(rubrics, true);

            // The form code is read twice, once with true and once with false. The reception
            // person is resolved only when both results are 1 or 6 and the card is an incoming or
            // incoming collective card.
            if (result.appealFormOfFeed == 1 || result.appealFormOfFeed == 6)
            {
                if (flatRc.Kind == RcType.InRc || flatRc.Kind == RcType.InCollective)
                {
                    var fpoCode = DataExtractorToSend.Get_FormaPodachiObraschenia(rubrics, false);
                    if (fpoCode == 1 || fpoCode == 6)
                    {
                        var whos = await Hatiko.CurrentProvider.GetWhosAsync(flatRc.Isn);
                        if (whos.Length > 0)
                        {
                            // Only the first person returned is used. With no persons, no
                            // reception person id or event date is set.
                            var who = whos[0];

                            using (var db = DCC.Get())
                            {
                                // The mapping is keyed by both the card-side person Isn and the
                                // current user's organisation, so the same person can map to
                                // different remote ids per organisation.
                                var row =
                                    db.Table_OrgReceptionPersons.FirstOrDefault(
                                        x => x.SedIsn == who.Isn && x.OrgId == AppVariables.CurrentUserOrgId);
                                if (row != null)
                                {
                                    // An existing mapping reuses its remote id. The event date is
                                    // the card's registration date in the same text format as the
                                    // other dates.
                                    result.reOrgReceptionPersonId = row.SoId;
                                    result.eventDate = flatRc.RegDate.ToString("yyyy-MM-dd HH:mm:ss");
                                }
                                else
                                {
                                    var createPersonResponse = await SoCore.CreateReOrgReceptionPersonAsync(
                                        Sender_Logger.Instance,
                                        ss, who.LastName, who.MiddleName, who.FirstName, who.Position);
                                    // Only a service code of 200 counts as created. Any other code
                                    // throws with the service text and stops building the payload.
                                    if (createPersonResponse.SoCode == 200)
                                    {
                                        // The new mapping is saved right away, outside any
                                        // transaction, so later sends for the same person reuse it
                                        // instead of creating another remote person.
                                        var newRow = db.CreateInContext<DB_OrgReceptionPerson>();
                                        newRow.OrgId = AppVariables.CurrentUserOrgId;
                                        newRow.SedIsn = who.Isn;
                                        newRow.SoId = createPersonResponse.GetNewPersonId();
                                        db.SaveChanges();
                                        //
                                        Trace__Logger.Instance.Write(
                                            "'" + DatabaseLogic.CurrentUser.Login + "' добавил ЛПУП '" +
                                            who.Surname + "'",
                                            Consts.MethodName());
                                        //
                                        result.reOrgReceptionPersonId = newRow.SoId;
                                        result.eventDate = flatRc.RegDate.ToString("yyyy-MM-dd HH:mm:ss");
                                    }
                                    else
                                    {
                                        throw new Exception("Не удалось создать лицо проводящее личный приём:\r\n\r\n" +
                                                            createPersonResponse.SoText);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            result.appealKind = DataExtractorToSend.GetAppealKindByRubric(rubrics);
            //-
            if (flatRc.FactDate != null)
            {
                result.executionDate = flatRc.FactDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                //
                var arf = DataExtractorToSend.GetFormOfAnswerToCheck(rubrics);
                result.appealResponseForm = arf.ToList();
                //пишем в результат номер дела, если собираемся закрывать
                result.caseNumber = await DataExtractorToSend.GetCaseNumAsync(flatRc.Isn);
            }
            else
            {
                result.executionDate = null;
            }

            // As in the other builders, a missing planned date gives an execution period of 15
            // days from the current local time.
            result.SetExecutionPeriod(flatRc.PlanDate != null ? flatRc.PlanDate.GetValueOrDefault() : DateTime.Now.AddDays(15));
            result.registrationNumberSED = flatRc.RegNumber;
            result.appealContent = flatRc.Contents;

            return result;
        }

        /// <summary>
        /// Builds the edit payload with the same rubric-based fields. The appeal type goes into
        /// appealType_KOSTYL, and a finished card has its response send date cleared.
        /// </summary>
        internal static async Task<SO_Out_AppealData_EditOrg> Create_AppealData_For_EditOrgAsync(
            MyOrgStoredSettings ss, int rcIsn, DpFlatRc flatRc)
        {
            var rubrics = await Hatiko.CurrentProvider.GetRubricsAsync(rcIsn);

            var result = new SO_Out_AppealData_EditOrg();

            string tema, podtema;
            DataExtractorToSend.GetTopicAndSubTopic(rubrics, out tema, out podtema);
            result.topicCode = tema;
            result.subTopicCode = podtema;

            result.appealType_KOSTYL = GetAppealType(flatRc);
            result.appealFormOfFeed = DataExtractorToSend.Get_FormaPodachiObraschenia(rubrics, true);

            result.appealKind = DataExtractorToSend.GetAppealKindByRubric(rubrics);
            //-
            if (flatRc.FactDate != null)
            {
                result.executionDate = flatRc.FactDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                //
                var arf = DataExtractorToSend.GetFormOfAnswerToCheck(rubrics);
                result.appealResponseForm = arf.ToList();
                //пишем в результат номер дела, если собираемся закрывать
                result.caseNumber = await DataExtractorToSend.GetCaseNumAsync(flatRc.Isn);
                // Clearing responseSendDate happens only on the finished-card path. An unfinished
                // card leaves it as the payload object initialised it.
                result.responseSendDate = null;
            }
            else
            {
                result.executionDate = null;
            }

            result.SetExecutionPeriod(flatRc.PlanDate != null ? flatRc.PlanDate.GetValueOrDefault() : DateTime.Now.AddDays(15));
            result.registrationNumberSED = flatRc.RegNumber;
            result.appealContent = flatRc.Contents;

            return result;
        }

        /// <summary>
        /// Stamps each listed addressee row of the card with the send result. The addressee list
        /// must not be null. Isns whose row cannot be found are skipped.
        /// </summary>
        protected async Task UpdateAddresseSentDateAsync(string aplIdNum, RequestResult requestResult, List<int> adrs)
        {
            if (adrs.Count > 0)
            {
                foreach (var adrIsn in adrs)
                {
                    var adrFromRC = await Hatiko.CurrentProvider.GetRefSendByIsnAsync(adrIsn);
                    if (adrFromRC != null)
                    {
                        DateTime? datR = null;
                        // The addressee gets a registration date only when the appeal id number is
                        // non-empty. Otherwise null is passed and only the note and send date
                        // change.
                        if (!string.IsNullOrEmpty(aplIdNum))
                            datR = DateTime.Now;

                        // The new result goes in front of the old note, so the newest entry comes
                        // first. For example, an old note "A" with code 200 and text "OK" becomes
                        // "<time:200:OK>" followed by a line break and "A".
                        var newNote =
                            $"<{DateTime.Now}:{requestResult.SoCode}:{requestResult.SoText}>\r\n{adrFromRC.Note}";

                        // The document Isn comes from the fetched addressee row itself, unlike the
                        // marked-addressee variant, which passes the outgoing card's Isn.
                        await Hatiko.CurrentProvider.StoredProcedures.UpdateRefSendAsync(adrFromRC.IsnRefDoc,
                            adrFromRC.IsnRefSend, adrFromRC.IsnContact,
                            DateTime.Now, adrFromRC.SendPerson, adrFromRC.IsnDelivery, newNote.Trim(),
                            aplIdNum, datR, 0);
                        Sender_Logger.Instance.Write(
                            $"Изменён адресат isn:{adrFromRC.IsnRefSend} - '{newNote}'",
                            Consts.MethodName());
                    }
                }
            }
        }

        /// <summary>
        /// Same stamping as UpdateAddresseSentDateAsync, but applied to the card's addressees
        /// marked for sending. It uses the response date of the request in the note instead of the
        /// current time. An empty selection updates nothing.
        /// </summary>
        protected async Task UpdateMarkedAddresseSentDateAsync(string aplIdNum, RequestResult rq, OutRcViewModel outRC)
        {
            Sender_Logger.Instance.Write($"Обновление адресатов исходящей РК {outRC.Isn}..", Consts.MethodName());

            // мы выбираем некоторых адресатов (для переотправки возможно)
            var adrs = outRC.Addresses.Where(x => x.MarkToSend).ToArray();
            if (adrs.Length > 0)
            {
                foreach (var adr in adrs)
                {
                    var adrFromRC = await Hatiko.CurrentProvider.GetRefSendByIsnAsync(adr.Isn);
                    if (adrFromRC != null)
                    {
                        DateTime? datR = null;
                        if (!string.IsNullOrEmpty(aplIdNum))
                            datR = DateTime.Now;

                        // The response date is used so the note shows when the service answered,
                        // not when the note was written.
                        var newNote =
                            $"<{rq.ResponseDate}:{rq.SoCode}:{rq.SoText}>\r\n{adrFromRC.Note}";

                        Sender_Logger.Instance.Write($"Новое примечание для адресата {adrFromRC.IsnRefSend}: {newNote}",
                            Consts.MethodName());

                        Sender_Logger.Instance.Write($"Новое примечание для адресата {adrFromRC.IsnRefSend}: занесение...",
                            Consts.MethodName());

                        // The outgoing card's Isn is passed as the document reference, and the
                        // send date is the current time.
                        await Hatiko.CurrentProvider.StoredProcedures.UpdateRefSendAsync(outRC.Isn,
                            adrFromRC.IsnRefSend, adrFromRC.IsnContact,
                            DateTime.Now, adrFromRC.SendPerson, adrFromRC.IsnDelivery, newNote.Trim(),
                            aplIdNum, datR, 0);
                        Sender_Logger.Instance.Write($"Изменён адресат {adrFromRC.IsnRefSend}",
                            Consts.MethodName());
                    }
                }
            }
        }

        /// <summary>
        /// Maps the remote status code to the local status. Some names differ, so Denied gives
        /// Deny, Returned gives Return and Accepted gives Execute. Any code not listed is logged
        /// and falls back to Null, so the method never throws on a new code.
        /// </summary>
        protected SoStatusInIpo ConvertStatus(SoStatusCode ssc)
        {
            switch (ssc)
            {
                case SoStatusCode.Null:
                    return SoStatusInIpo.Null;
                case SoStatusCode.Denied:
                    return SoStatusInIpo.Deny;
                case SoStatusCode.Abolished:
                    return SoStatusInIpo.Abolished;
                case SoStatusCode.Created:
                    return SoStatusInIpo.Created;
                case SoStatusCode.Sent:
                    return SoStatusInIpo.Sent;
                case SoStatusCode.Returned:
                    return SoStatusInIpo.Return;
                case SoStatusCode.Accepted:
                    return SoStatusInIpo.Execute;
                case SoStatusCode.Actualizing:
                    return SoStatusInIpo.Actualizing;
                case SoStatusCode.AppealUpdate:
                    return SoStatusInIpo.Update;
                case SoStatusCode.SendingToVerify:
                    return SoStatusInIpo.SendingToVerify;
                case SoStatusCode.SendingToVerifyError:
                    return SoStatusInIpo.SendingToVerifyError;
                case SoStatusCode.AppealIsSentForReview:
                    return SoStatusInIpo.AppealIsSentForReview;
                case SoStatusCode.ReturnedForRevision:
                    return SoStatusInIpo.ReturnedForRevision;
                default:
                    Sender_Logger.Instance.Write($"Нет варианта для {ssc}", Consts.MethodName());
                    return SoStatusInIpo.Null;
            }
        }

        /// <summary>
        /// Handles the service reply. A reply other than 200 only prepends to the status history,
        /// also sets the local status for operations other than unload, records the exchange as an
        /// error and returns false. A 200 reply goes on to record the exchange and returns true.
        /// </summary>
        protected async Task<bool> ProcessAnswer(RequestResult rq, MyOrgStoredSettings ss, OutRcViewModel rcToSend,
            List<int> customsAdrsIsns = null)
        {
            Sender_Logger.Instance.Write("Обработка ответа от СО...", Consts.MethodName());

            // The existing history is read before anything is written, so every new entry below is
            // put in front of the old value.
            var arHistoryValue = await Hatiko.CurrentProvider.GetRcArValueAsync(rcToSend.Isn, "soappealstatushistory");
            var aplStatusRaw =
                await AppealsDownloader.GetAppealStatusCodeAsync(ss, rcToSend.AppealIdNumber);

            // A status lookup that returns nothing counts as Null, and ConvertStatus then gives
            // the Null local status.
            var aplStatus = aplStatusRaw ?? SoStatusCode.Null;

            //после ответа СО, вычисляем статус обращения в ИПО
            var ssii = ConvertStatus(aplStatus);
            Sender_Logger.Instance.Write($"Код ответа от СО: {rq.StatusCode}", Consts.MethodName());
            // Any HTTP status other than 200 OK takes the error path, however the service worded
            // its text.
            if (rq.StatusCode != HttpStatusCode.OK)
            {
                    // For an unload, only the history is extended. The local status is left
                    // unchanged.
                    if (rcToSend.SoOperation == SoOperationKind.UNLOAD)
                    {
                        //не ошибка считаем выгрузку, не выставляем статус обращения (для 'выгрузка' не настроено)
                        var nStr1 = $"<{rq.ResponseDate} {rq.SoText}>{arHistoryValue}";
                        await ArHelper.EditArAsync(rcToSend.Isn, rcToSend.Number, rcToSend.DocDat, "soappealstatushistory", nStr1.Trim());
                    }
                    else
                    {
                        await rcToSend.SetStatusInIpo(ssii);
                        await ArHelper.EditArAsync(rcToSend.Isn, rcToSend.Number, rcToSend.DocDat, "soappealstatushistory",
                                $"<{rq.ResponseDate} {rq.SoText}>{arHistoryValue}");
                    }

                    // The failed exchange is still recorded, with the converted status passed so
                    // SaveInfoInDb writes it into StatusIpo and IsError comes out true.
                    await SaveInfoInDb(rcToSend.Isn, rq, rcToSend.AppealIdNumber, rcToSend, ssii, customsAdrsIsns);
                    rcToSend.SentProgress = SendProgressKind.ONLY_ERRORS_IN_FOOTER;
                    return false;
            }

            // The status repository is updated only when the service actually returned a status. A
            // lookup with no result leaves the stored statuses as they were.
            if (aplStatusRaw.HasValue)
            {
                AppealsStatusesRepo.SetStatuses(rcToSend.AppealIdNumber, aplStatus, null);
            }

            // A card without a "soappealstatusipo" value gets an explicit Null status, so the
            // attribute exists after a successful send.
            var arStatusIpoValue = await Hatiko.CurrentProvider.GetRcArValueAsync(rcToSend.Isn, "soappealstatusipo");
            if (string.IsNullOrEmpty(arStatusIpoValue))
                await rcToSend.SetStatusInIpo(SoStatusInIpo.Null);

            // The pending operation is dropped before the addressees and history are updated.
            await rcToSend.DropSoOperationAsync();

            // отмечаем адресатов отправленным
            if (customsAdrsIsns == null)
                await UpdateMarkedAddresseSentDateAsync(rcToSend.AppealIdNumber, rq, rcToSend);
            else
                await UpdateAddresseSentDateAsync(rcToSend.AppealIdNumber, rq, customsAdrsIsns);
            //
            await SaveInfoInDb(rcToSend.Isn, rq, rcToSend.AppealIdNumber, rcToSend, null, customsAdrsIsns);

            // A successful entry records the operation caption, the service text and the remote
            // status caption, and goes in front of the existing history.
            var historyStr = $"<{rq.ResponseDate} {rcToSend.SoOperation.GetCaption()}: {rq.SoText} Статус СО: {aplStatus.GetCaption()}>{arHistoryValue}";
            //
            await ArHelper.EditArAsync(rcToSend.Isn, rcToSend.Number, rcToSend.DocDat, "soappealstatushistory", historyStr.Trim());

            // The id that SaveInfoInDb returns is not checked. A save that failed, which
            // SaveInfoInDb already showed, still ends here with SUCCESS and true.
            rcToSend.SentProgress = SendProgressKind.SUCCESS;

            return true;
        }

        /// <summary>
        /// Looks up the appeal's remote status by its id number and returns it as a local status.
        /// When the service returns nothing, the result stays Null and the status repository is
        /// left untouched.
        /// </summary>
        protected async Task<SoStatusInIpo> GetStatusIpoByAppealAsync(MyOrgStoredSettings ss,
            OutRcViewModel rcToSend)
        {
            Sender_Logger.Instance.Write("Поиск статуса обращения " + rcToSend.AppealIdNumber + " в БД ИПО_СО...",
                Consts.MethodName());

            // Starting from the converted Null keeps the result a valid local status when no
            // remote status exists.
            var result = ConvertStatus(SoStatusCode.Null);

            var aplStatusRaw =
                await AppealsDownloader.GetAppealStatusCodeAsync(ss, rcToSend.AppealIdNumber);
            if (aplStatusRaw.HasValue)
            {
                AppealsStatusesRepo.SetStatuses(rcToSend.AppealIdNumber, aplStatusRaw.Value, null);
                result = ConvertStatus(aplStatusRaw.Value);
            }

            Sender_Logger.Instance.Write($"Поиск статуса обращения {rcToSend.AppealIdNumber} в БД ИПО_СО: найден {result}",
                Consts.MethodName());
            return result;
        }

        protected async Task<Tuple<string, string>> GetReportTextAndSig(OutRcViewModel rcToSend)
        {
            string txt = null;
            string eds = null;

            // The cover letter text and signature are read only for a card whose control flag is
            // 1. Every other card, or a control card without a report-text file, gives a pair of
            // nulls.
            if (rcToSend.IsControl == 1) // только если контрольный - читаем сопровод
            {
                //извлекаем тест сопроводительного письма
                var rtf = rcToSend.Files.FirstOrDefault(x => x.IsReportTextFile);
                if (rtf != null)
                {
                    // The first file flagged as report text is unloaded to the system temp folder
                    // and read whole as text.
                    var txtFilePath = await Hatiko.CurrentProvider.UnloadFileAsync(rcToSend.Isn, rtf.FileIsn,
                        Path.GetTempPath(), true);
                    txt = File.ReadAllText(txtFilePath);
                    try
                    {
                        // Deleting the temporary copy is best effort. A failure is swallowed so
                        // the text already read is still returned.
                        File.Delete(txtFilePath);
                    }
                    catch
                    {
                    }

                    // Only the first signature of the file is taken. A file without signatures
                    // gives a null signature alongside its text.
                    eds = rtf.Sigs.FirstOrDefault()?.Content;
                }
            }

            return new Tuple<string, string>(txt, eds);
        }

        /// <summary>
        /// Returns the text and signature for an appeal consideration. The text defaults to the
        /// card's annotation and is replaced by the contents of the first file flagged for this
        /// purpose, if one exists. Unlike the report text, this runs whatever the card's control
        /// flag is.
        /// </summary>
        protected async Task<Tuple<string, string>> GetAplConsTextAndSig(OutRcViewModel rcToSend)
        {
            var txt = rcToSend.Annotat;
            string eds = null;

            //извлекаем тест сопроводительного письма
            var rtf = rcToSend.Files.FirstOrDefault(x => x.IsAplConsTextFile);
            if (rtf != null)
            {
                var txtFilePath = await Hatiko.CurrentProvider.UnloadFileAsync(rcToSend.Isn, rtf.FileIsn,
                    Path.GetTempPath(), true);
                // Once the flagged file is read, its contents replace the annotation completely.
                // An empty file therefore gives empty text rather than the annotation.
                txt = File.ReadAllText(txtFilePath);
                try
                {
                    File.Delete(txtFilePath);
                }
                catch
                {
                }

                eds = rtf.Sigs.FirstOrDefault()?.Content;
            }

            return new Tuple<string, string>(txt, eds);
        }
    }
}
