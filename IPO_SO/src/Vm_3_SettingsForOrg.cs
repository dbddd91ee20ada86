/*
 * Backs a settings page that lists the unlocked organizations in the database and, for the one
 * selected, loads its stored settings into bindable properties. Picking an organization triggers
 * the load through the OnPropertyChanged override. The selector commands fill id/name pairs from
 * pickers reached through Hatiko.CurrentProvider.Vocabularies, and the check command tests the СО
 * connection with the URL, client id and secret. Saving first validates the required fields, then
 * clamps the download interval and writes to both the selected organization's row and the first
 * system-settings row. Undo reloads the same fields, and every load or save ends by clearing
 * GotChanges.
 */
using EdDelo;
using EdExtensions;
using EdWpfPack;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Picks;
using IPO_SO_Shared;
using VeldeLin;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace IPO_SO
{
    internal sealed partial class Vm_3_SettingsForOrg : BaseSettingsVM, IOnShow
    {
        /// <summary>
        /// RefreshOrgsList and Clear_Mode clear and refill this same collection instead of
        /// assigning a new one, so a bound list follows the changes through collection
        /// notifications.
        /// </summary>
        public ObservableCollection<IpoOrgVm> OC_Orgs { get; set; } = new ObservableCollection<IpoOrgVm>();

        #region SelectedOrg
        /// <summary>
        /// The OnPropertyChanged override reacts to this property's name by updating IsOrgSelected
        /// and reloading that organization's settings into the fields below.
        /// </summary>
        private IpoOrgVm _OC_SelectedOrg;
        public IpoOrgVm OC_SelectedOrg
        {
            get => _OC_SelectedOrg;
            set => SetPropertyCustom(ref _OC_SelectedOrg, value);
        }

        /// <summary>
        /// Mirrors whether OC_SelectedOrg is non-null; it is set only by the OnPropertyChanged
        /// override.
        /// </summary>
        private bool _IsOrgSelected;
        public bool IsOrgSelected
        {
            get => _IsOrgSelected;
            set => SetPropertyCustom(ref _IsOrgSelected, value);
        }
        #endregion

        #region Кнопка проверки SoШлюза
        private ICommand _CheckSoConnectionCommand;
        public ICommand CheckSoConnectionCommand
        {
            get
            {
                // The command is built once and cached. Its CanExecute blocks it while a check is
                // running (SoChecking) and while AppVariables.Offline is true.
                return _CheckSoConnectionCommand ?? (_CheckSoConnectionCommand =
                  new EdRelayCommand(async x => await CheckSoConnectionAsync(),
                  x => !SoChecking && !AppVariables.Offline));
            }
        }

        /// <summary>
        /// The URL, client id and secret are all required. If any is missing, a warning is shown
        /// and the method returns before SoChecking is touched. The URL goes through Urlfy and the
        /// Guid is passed in its string form.
        /// </summary>
        private async Task CheckSoConnectionAsync()
        {
            if (string.IsNullOrEmpty(OgBaseUrl) ||
                !OgClientId.HasValue ||
                string.IsNullOrEmpty(OgSecretId))
            {
                EdMessa.ShowWarning("Не заполнены данные для проверки подключения к СО.\r\nОбратитесь к системному технологу организации.", "Внимание");
                return;
            }

            // The GotChanges value is captured before the check. Each exit path below sets the
            // flag back to false only when it was false at the start. A bare connection check then
            // leaves the page unmarked, while edits made earlier stay flagged for saving.
            var gotChgsFlag = GotChanges;
            // While this is true, the command's CanExecute keeps it disabled. Each of the three
            // outcomes below sets it back to false.
            SoChecking = true;

            try
            {
                // A true result shows an info message and a false result shows nothing from here.
                // An exception is written to the trace log and then shown as an error.
                if (await SoTester.TestConnectionOrShutdownAsync(OgBaseUrl.Urlfy(), OgClientId.ToString(), OgSecretId))
                {
                    SoChecking = false;
                    if (!gotChgsFlag) GotChanges = false;
                    EdMessa.ShowInfo("Подключение выполнено.", "Информация");
                }
                else
                {
                    SoChecking = false;
                    if (!gotChgsFlag) GotChanges = false;
                }
            }
            catch (Exception ex)
            {
                SoChecking = false;
                if (!gotChgsFlag) GotChanges = false;
                Trace__Logger.Instance.Write(ex, "CheckSoConnectionAsync");
                EdMessa.ShowError(ex, "Проверка подключения к СО не выполнена");
            }
        }

        private bool _SoChecking;
        public bool SoChecking { get => _SoChecking; set => SetPropertyCustom(ref _SoChecking, value); }
        #endregion

        #region Выбор текущей организации в которой открыта система
        private ICommand _SelectCurrentOrgCommand;
        public ICommand SelectCurrentOrgCommand
        {
            get
            {
                return _SelectCurrentOrgCommand ?? (_SelectCurrentOrgCommand =
                  new EdRelayCommand
                  (x => SelectCurrentOrg()));
            }
        }

        /// <summary>
        /// Opens the organization picker and keeps only the first returned item. Cancelling leaves
        /// both fields unchanged. Unlike the other selectors in this class, it sets GotChanges
        /// itself, and picker errors are logged and shown rather than thrown.
        /// </summary>
        private void SelectCurrentOrg()
        {
            try
            {
                var opts = new ClassifSelectorOptions(ItemTypeKind.BaseGroupOnly) { Select = SelectKind.BaseOrgAndGroup };
                var ret = Hatiko.CurrentProvider.Vocabularies.Organiz_Select(opts).FirstOrDefault();
                if (ret != null)
                {
                    CurrentOrgUnp = Convert.ToString(ret.UNP);
                    CurrentOrgName = Convert.ToString(ret.Name);
                    GotChanges = true;
                }
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, "SelectCurrentOrg");
                EdMessa.ShowError(ex, "Ошибка");
            }
        }
        #endregion

        #region Выбор вида рассылки
        private ICommand _SelectDeliveryKindCommand;
        public ICommand SelectDeliveryKindCommand
        {
            get
            {
                return _SelectDeliveryKindCommand ?? (_SelectDeliveryKindCommand =
                  new EdRelayCommand
                  (x => SelectDeliveryKind()));
            }
        }
        private void SelectDeliveryKind()
        {
            // No options are passed, and picker exceptions are not caught here. A pick writes the
            // id and the display name together so they stay in step.
            var ret = Hatiko.CurrentProvider.Vocabularies.Delivery_Select(null).FirstOrDefault();
            if (ret != null)
            {
                DeliveryKindIsn = ret.Isn;
                DeliveryKindName = ret.Name;
            }
        }
        #endregion

        #region Выбор адреса СО (из нашего справочника адресов)
        private ICommand _SelectSoAddrCommand;
        public ICommand SelectSoAddrCommand
        {
            get
            {
                return _SelectSoAddrCommand ?? (_SelectSoAddrCommand =
                  new EdRelayCommand
                  (x => SelectSoAddr()));
            }
        }

        /// <summary>
        /// Uses the same picker options as SelectCurrentOrg but stores the item's DCode and Name as
        /// the СО address pair. CheckRequired later tests only the name.
        /// </summary>
        private void SelectSoAddr()
        {
            var opts = new ClassifSelectorOptions(ItemTypeKind.BaseGroupOnly) { Select = SelectKind.BaseOrgAndGroup };
            var ret = Hatiko.CurrentProvider.Vocabularies.Organiz_Select(opts).FirstOrDefault();
            if (ret != null)
            {
                SoAddrDue = ret.DCode;
                SoAddrName = ret.Name;
            }

        }
        #endregion

        #region Выбор связки "Для отзыва"
        private ICommand _SelectLinkForOtozCommand;
        public ICommand SelectLinkForOtozCommand
        {
            get
            {
                return _SelectLinkForOtozCommand ?? (_SelectLinkForOtozCommand =
                  new EdRelayCommand
                  (x => SelectLinkForOtoz()));
            }
        }

        private void SelectLinkForOtoz()
        {
            // The link pickers for recall and for Zo pass SelectKind.All, while
            // SelectLinkForForward passes null options.
            var opts = new ClassifSelectorOptions(SelectKind.All);

            var ret = Hatiko.CurrentProvider.Vocabularies.Link_Select(opts).FirstOrDefault();

            if (ret != null)
            {
                LinkForOtoz_Isn = ret.Isn;
                // The display text joins the link's name and its back link's name. With a back
                // link the result is, for example, "A - B". When BackLink is null, the
                // null-conditional yields null and the text becomes "A - " with a trailing
                // separator.
                LinkForOtoz_Name = ret.Name + " - " + (ret.BackLink)?.Name;
            }
        }
        private int? linkForOtoz_Isn;
        public int? LinkForOtoz_Isn { get => linkForOtoz_Isn; set => SetPropertyCustom(ref linkForOtoz_Isn, value); }
        private string linkForOtoz_Name;
        public string LinkForOtoz_Name { get => linkForOtoz_Name; set => SetPropertyCustom(ref linkForOtoz_Name, value); }

        private string _CurrentOrgName;
        public string CurrentOrgName { get => _CurrentOrgName; set => SetPropertyCustom(ref _CurrentOrgName, value); }

        private string _CurrentOrgUnp;
        public string CurrentOrgUnp { get => _CurrentOrgUnp; set => SetPropertyCustom(ref _CurrentOrgUnp, value); }

        /// <summary>
        /// This starts without a count. RefreshOrgsList rewrites it with the number of listed
        /// organizations after each one is added.
        /// </summary>
        private string _OrgHeaderTitle = $"ОРГАНИЗАЦИИ В СОСТАВЕ ЛИЦЕНЗИИ";
        public string OrgHeaderTitle { get => _OrgHeaderTitle; set => SetPropertyCustom(ref _OrgHeaderTitle, value); }

        #endregion

        #region Выбор связки "Zo -> SED"

        private ICommand _SelectLinkForZoCommand;
        public ICommand SelectLinkForZoCommand
        {
            get
            {
                return _SelectLinkForZoCommand ?? (_SelectLinkForZoCommand =
                  new EdRelayCommand
                  (x => SelectLinkForZo()));
            }
        }

        private void SelectLinkForZo()
        {
            var opts = new ClassifSelectorOptions(SelectKind.All);

            var ret = Hatiko.CurrentProvider.Vocabularies.Link_Select(opts).FirstOrDefault();

            if (ret != null)
            {
                LinkForZo_Isn = ret.Isn;
                // The name is built the same way as for the recall link: a missing back link
                // leaves a trailing " - ".
                LinkForZo_Name = ret.Name + " - " + (ret.BackLink)?.Name;
            }
        }

        private int? linkForZo_Isn;
        /// <summary>
        /// No command here sets this field. It is only loaded from the organization row and saved
        /// back to it.
        /// </summary>
        private int _zoLastDays;

        public int? LinkForZo_Isn { get => linkForZo_Isn; set => SetPropertyCustom(ref linkForZo_Isn, value); }

        public int ZoLastDays { get => _zoLastDays; set => SetPropertyCustom(ref _zoLastDays, value); }

        private string linkForZo_Name;
        public string LinkForZo_Name { get => linkForZo_Name; set => SetPropertyCustom(ref linkForZo_Name, value); }

        #endregion

        #region СО поля

        /// <summary>
        /// Loaded from the organization's SoClientId. SaveSettingsInDB writes the secret and URL
        /// back, but not this value.
        /// </summary>
        private Guid? _OgClientId; public Guid? OgClientId { get => _OgClientId; set => SetPropertyCustom(ref _OgClientId, value); }
        private string _OgSecretId; public string OgSecretId { get => _OgSecretId; set => SetPropertyCustom(ref _OgSecretId, value); }
        /// <summary>
        /// The URL is read from and written to the first system-settings row, not the organization
        /// row, so saving it for one organization changes it for every organization.
        /// </summary>
        private string _OgBaseUrl; public string OgBaseUrl { get => _OgBaseUrl; set => SetPropertyCustom(ref _OgBaseUrl, value); }
        /// <summary>
        /// Held as text for binding, with "180" as the default. SaveSettingsInDB parses it and
        /// replaces values it does not accept.
        /// </summary>
        private string _AppealDownloadInterval = "180";
        public string AppealDownloadInterval { get => _AppealDownloadInterval; set => SetPropertyCustom(ref _AppealDownloadInterval, value); }

        #endregion

        #region "Для перенаправления"
        private ICommand _SelectLinkForForwardCommand;
        public ICommand SelectLinkForForwardCommand
        {
            get
            {
                return _SelectLinkForForwardCommand ?? (_SelectLinkForForwardCommand =
                  new EdRelayCommand
                  (x => SelectLinkForForward()));
            }
        }

        /// <summary>
        /// Passes null options where the recall and Zo selectors pass SelectKind.All. The name is
        /// composed the same way, including the trailing separator when there is no back link.
        /// </summary>
        private void SelectLinkForForward()
        {
            var ret = Hatiko.CurrentProvider.Vocabularies.Link_Select(null).FirstOrDefault();

            if (ret != null)
            {
                LinkForForward_Isn = ret.Isn;
                LinkForForward_Name = ret.Name + " - " + (ret.BackLink)?.Name;
            }
        }

        private int? _LinkForForward_Isn;
        public int? LinkForForward_Isn
        {
            get { return _LinkForForward_Isn; }
            set { SetPropertyCustom(ref _LinkForForward_Isn, value); }
        }

        private string _LinkForForward_Name;
        public string LinkForForward_Name
        {
            get { return _LinkForForward_Name; }
            set { SetPropertyCustom(ref _LinkForForward_Name, value); }
        }
        #endregion

        #region Выгружать основные обращения с запросами
        private bool _UnloadAppealWithQuery;
        public bool UnloadAppealWithQuery
        {
            get { return _UnloadAppealWithQuery; }
            set { SetPropertyCustom(ref _UnloadAppealWithQuery, value); }
        }
        #endregion

        #region Выбор вершины в которую пойдет новая организация
        private ICommand _SelectNewOrgVertexCommand;
        public ICommand SelectNewOrgVertexCommand
        {
            get
            {
                return _SelectNewOrgVertexCommand ?? (_SelectNewOrgVertexCommand =
                  new EdRelayCommand
                  (x => SelectNewOrgVertex()));
            }
        }
        /// <summary>
        /// Uses ItemTypeKind.Group, whereas the current-organization and СО-address pickers use
        /// BaseGroupOnly. Errors are logged and shown instead of propagating.
        /// </summary>
        private void SelectNewOrgVertex()
        {
            try
            {
                var opts = new ClassifSelectorOptions(ItemTypeKind.Group) { Select = SelectKind.BaseOrgAndGroup };
                var ret = Hatiko.CurrentProvider.Vocabularies.Organiz_Select(opts).FirstOrDefault();
                if (ret != null)
                {
                    NewOrgVertexName = Convert.ToString(ret.Name);
                    // The DCode is converted with Convert.ToString, as is the name, before being
                    // stored.
                    NewOrgVertexDCode = Convert.ToString(ret.DCode);
                }
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, "SelectNewOrgVertex");
                EdMessa.ShowError(ex, "Ошибка");
            }
        }

        private string _NewOrgVertexDCode;
        public string NewOrgVertexDCode
        {
            get { return _NewOrgVertexDCode; }
            set { SetPropertyCustom(ref _NewOrgVertexDCode, value); }
        }

        private string _NewOrgVertexName;
        public string NewOrgVertexName
        {
            get { return _NewOrgVertexName; }
            set { SetPropertyCustom(ref _NewOrgVertexName, value); }
        }

        #endregion

        #region Настройки рассылки
        /// <summary>
        /// Nullable so that an organization without a chosen delivery kind loads as null. Only the
        /// matching name is checked by CheckRequired.
        /// </summary>
        private int? deliveryKindIsn;
        public int? DeliveryKindIsn
        {
            get => deliveryKindIsn;
            set => SetPropertyCustom(ref deliveryKindIsn, value);
        }

        private string deliveryKindName;
        public string DeliveryKindName
        {
            get => deliveryKindName;
            set => SetPropertyCustom(ref deliveryKindName, value);
        }

        private string soAddrDue;
        public string SoAddrDue
        {
            get => soAddrDue;
            set => SetPropertyCustom(ref soAddrDue, value);
        }
        private string soAddrName;
        public string SoAddrName
        {
            get => soAddrName;
            set => SetPropertyCustom(ref soAddrName, value);
        }
        #endregion

        #region Новые флаги
        private bool _DeleteFilesAfterReg;
        public bool DeleteFilesAfterReg { get => _DeleteFilesAfterReg; set => SetPropertyCustom(ref _DeleteFilesAfterReg, value); }

        private bool _AddNameBeforeOrgName;
        public bool AddNameBeforeOrgName { get => _AddNameBeforeOrgName; set => SetPropertyCustom(ref _AddNameBeforeOrgName, value); }

        /// <summary>
        /// When this is on, CheckRequired also requires AnonimComradeFio, for users who are not the
        /// database owner.
        /// </summary>
        private bool _AddAnonimComradeToSed;
        public bool AddAnonimComradeToSed { get => _AddAnonimComradeToSed; set => SetPropertyCustom(ref _AddAnonimComradeToSed, value); }

        private string _AnonimComradeFio;
        public string AnonimComradeFio { get => _AnonimComradeFio; set => SetPropertyCustom(ref _AnonimComradeFio, value); }

        private bool _KeepAnonimFlagToRc;
        public bool KeepAnonimFlagToRc { get => _KeepAnonimFlagToRc; set => SetPropertyCustom(ref _KeepAnonimFlagToRc, value); }

        private bool _SelectMainCardFlag;
        public bool SelectMainCardFlag { get => _SelectMainCardFlag; set => SetPropertyCustom(ref _SelectMainCardFlag, value); }

        private bool _GetAppealAsPdf;
        public bool GetAppealAsPdf { get => _GetAppealAsPdf; set => SetPropertyCustom(ref _GetAppealAsPdf, value); }
        #endregion
    }

    #region Contructor
    partial class Vm_3_SettingsForOrg
    {
        public Vm_3_SettingsForOrg()
        {
        }
    }
    #endregion

    #region IOnShow
    partial class Vm_3_SettingsForOrg
    {
        /// <summary>
        /// Rebuilds the list first so that the selection refers to fresh items. The database owner
        /// starts with nothing selected. Any other user gets the listed organization whose Id
        /// equals their OrgId, or null if that organization is locked and therefore not listed.
        /// </summary>
        public void OnShow()
        {
            RefreshOrgsList();
            if (DatabaseLogic.CurrentUserIsDbOwner) OC_SelectedOrg = null;
            else OC_SelectedOrg = OC_Orgs.FirstOrDefault(x => x.Id == DatabaseLogic.CurrentUser.OrgId);
        }
    }
    #endregion

    #region Save/Undo
    partial class Vm_3_SettingsForOrg
    {
        /// <summary>
        /// Validation failures come back as one exception whose message lists the missing fields.
        /// They are shown under a stop heading and nothing is written. After a successful write,
        /// GotChanges is cleared and a success notification is shown. The short delay only gives
        /// the override an awaited step.
        /// </summary>
        protected override async Task SaveSettingsAsync()
        {
            try
            {
                CheckRequired();
            }
            catch (Exception ex)
            {
                EdMessa.ShowStop("Необходимо заполнить:\r\n" + ex.GetRootMessage(), "Стоп");
                return;
            }

            SaveSettingsInDB();
            GotChanges = false;
            Notificator.ShowNotify(NotificationType.Success, "Настройки успешно сохранены");
            await Task.Delay(10);
        }
        /// <summary>
        /// Collects every missing field before throwing, so one message lists them all. The URL is
        /// required for everyone, and the other fields only for users who are not the database
        /// owner. Example: a non-owner with an empty delivery kind and forward link gets two lines,
        /// "-Вид доставки" and "-Тип связки для перенаправления". Only the name halves of the
        /// id/name pairs are tested.
        /// </summary>
        private void CheckRequired()
        {
            var fails = new List<string>();
            if (string.IsNullOrEmpty(OgBaseUrl)) fails.Add("-URL для доступа к СО");

            if (!DatabaseLogic.CurrentUserIsDbOwner)
            {
                if (string.IsNullOrEmpty(CurrentOrgName)) fails.Add("-Текущая организация");
                if (string.IsNullOrEmpty(DeliveryKindName)) fails.Add("-Вид доставки");
                if (string.IsNullOrEmpty(SoAddrName)) fails.Add("-Адресат для отправки в СО");
                if (string.IsNullOrEmpty(LinkForOtoz_Name)) fails.Add("-Тип связки для отзыва");
                if (string.IsNullOrEmpty(LinkForForward_Name)) fails.Add("-Тип связки для перенаправления");
                if (string.IsNullOrEmpty(NewOrgVertexName)) fails.Add("-Вершина для добавления новых организаций");

                if (AddAnonimComradeToSed)
                {
                    if (string.IsNullOrEmpty(AnonimComradeFio)) fails.Add("-ФИО анонимного завителя");
                }
            }

            // The lines are joined with CRLF and carried in the exception message for
            // SaveSettingsAsync to display.
            if (fails.Any()) throw new Exception(string.Join("\r\n", fails));
        }

        /// <summary>
        /// The base call runs first, then the selection case. IsOrgSelected is updated before
        /// RefreshOrgSettings loads the new organization's values.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string callerProperty = "")
        {
            base.OnPropertyChanged(callerProperty);

            switch (callerProperty)
            {
                case nameof(OC_SelectedOrg):
                    IsOrgSelected = (OC_SelectedOrg != null);
                    RefreshOrgSettings();
                    break;
            }
        }

        /// <summary>
        /// The list is cleared before the query runs. If loading fails, the list keeps whatever was
        /// added before the exception, and the error is only shown, not logged.
        /// </summary>
        public void RefreshOrgsList()
        {
            OC_Orgs.Clear();

            try
            {
                using (var DB = DCC.Get())
                {
                    // With lazy loading off, navigation properties are filled only through the
                    // Include calls below. That is why Users is included before
                    // orgInDb.Users.Count is read.
                    DB.DisableProxiesAndLazyLoading();
                    // Keyed by SoClientId; the loop reads it with TryGetValue.
                    var usersCount_InOrg = DB_Organization_Repo.GetActiveUsersCountPerOrg();
                    // Only organizations whose LockFlag is false are listed, so locked ones never
                    // appear and cannot be selected in OnShow.
                    var allOrgsInDb = DB.DB_Organizations.Include(nameof(DB_Organization.Users)).Where(x => x.LockFlag == false).ToArray();
                    var usersInDb = DB.DB_IpoUsers.Include(nameof(DB_IpoUser.OwnerOrg)).ToArray();

                    foreach (var orgInDb in allOrgsInDb)
                    {
                        var model = new IpoOrgVm(orgInDb.Id);

                        var usersCount1 = orgInDb.Users.Count;
                        var usersCount2 = -1;
                        var usersCount = usersCount1 - usersCount2;

                        model.Name = orgInDb.OrgName;
                        model.ClientId = orgInDb.SoClientId;
                        model.ParentClientId = orgInDb.ParentClientId;
                        // The parent name is empty when an organization is its own parent
                        // (SoClientId equals ParentClientId). Otherwise it is the name of the
                        // listed organization with the matching client id, or null when the parent
                        // is locked or absent.
                        model.ParentName = orgInDb.SoClientId == orgInDb.ParentClientId ? string.Empty :
                            allOrgsInDb.FirstOrDefault(x => x.SoClientId == orgInDb.ParentClientId)?.OrgName;

                        model.LockFlag = orgInDb.LockFlag;

                        /* Доступное пользователей (из лицензии) */
                        model.UsersTotal = LicManager.AL.Pelf.Items.FirstOrDefault(x => x.clientId == orgInDb.SoClientId)?.usersCount ?? 0;

                        /* Используемое пользователей (вычисляем) */
                        int usersPerOrgCount = 0;
                        // Organizations with no entry in the dictionary show 0 users in use.
                        if (usersCount_InOrg.TryGetValue(orgInDb.SoClientId, out int tmp1))
                            usersPerOrgCount = tmp1;

                        /* Костыль учета объединенных в группу организаций */
                        var orgAccess = LicManager.AL.Pelf.Items.FirstOrDefault(x => x.clientId == orgInDb.SoClientId);
                        // Counts as a group only when more than one item names this organization
                        // as its parent. Example: two children give 2 and the group branch is
                        // taken. A single child gives 1, and only the plain count is shown.
                        var orgGroupFlag = LicManager.AL.Pelf.Items.Count(x => x.parentClientId == orgInDb.SoClientId) > 1;
                        if (orgGroupFlag)
                        {
                            int bugUsersTotalCounter = orgAccess.usersCount;
                            // When the organization's own usersCount is below the users in use,
                            // every item under it gets LockUsrsBug. Example: 10 allowed and 12
                            // used sets the flag on all of its child items.
                            if (bugUsersTotalCounter < usersPerOrgCount)
                            {
                                LicManager.AL.Pelf.Items.Where(x => x.parentClientId == orgInDb.SoClientId).ToList().ForEach(x => x.LockUsrsBug = true);
                            }

                            var orgGroupClientIds = LicManager.AL.Pelf.Items.Where(x => x.parentClientId == orgInDb.SoClientId).Select(x => x.clientId).ToArray(); ;
                            var orgsInGroup = allOrgsInDb.Where(x => orgGroupClientIds.Contains(x.SoClientId));
                            // Sums the non-deleted users of the listed organizations whose client
                            // ids belong to the group. With 5 used here and 17 across the group,
                            // the text reads "5 [всего 17]".
                            var groupUsersCount = orgsInGroup.Sum(x => x.Users.Count(y => y.IsDeleted == false));
                            model.UsersUsed = $"{usersPerOrgCount} [всего {groupUsersCount}]";
                        }
                        else model.UsersUsed = usersPerOrgCount.ToString();

                        OC_Orgs.Add(model);
                        // The header is rewritten after each add, so it ends with the final count,
                        // for example "[3]". If no organization is added, the header keeps its
                        // previous text.
                        OrgHeaderTitle = $"ОРГАНИЗАЦИИ В СОСТАВЕ ЛИЦЕНЗИИ [{OC_Orgs.Count}]";
                    }
                }
            }
            catch (Exception ex)
            {
                EdMessa.ShowError(ex.GetRootMessage(), "Ошибка");
            }
        }

        /// <summary>
        /// With nothing selected, the method returns before GotChanges is reset. If the
        /// organization row is no longer found, the fields keep the previously shown organization's
        /// values, yet GotChanges is still cleared.
        /// </summary>
        private void RefreshOrgSettings()
        {
            if (OC_SelectedOrg == null) return;

            using (var dbIpo = DCC.Get())
            {
                // The URL comes from the first system-settings row, and every other field comes
                // from the selected organization's row.
                var sysSettings = dbIpo.Table_AppSystemItems.FirstOrDefault();
                var siDb = dbIpo.DB_Organizations.Where(x => x.Id == OC_SelectedOrg.Id).FirstOrDefault();
                if (siDb != null)
                {
                    DeliveryKindIsn = siDb.DELIVERY_KIND_ISN;
                    DeliveryKindName = siDb.DELIVERY_KIND_NAME;
                    OgBaseUrl = sysSettings.SoUrl;
                    OgClientId = siDb.SoClientId;
                    OgSecretId = siDb.SoToken;
                    AppealDownloadInterval = siDb.CheckNewAppealsPauseSec.ToString();
                    SoAddrDue = siDb.SO_ADDR_DUE;
                    SoAddrName = siDb.SO_ADDR_NAME;
                    NewOrgVertexDCode = siDb.NewOrgVertexDCode;
                    NewOrgVertexName = siDb.NewOrgVertexName;
                    LinkForOtoz_Isn = siDb.LINK_FOR_OTOZ_ISN;
                    LinkForOtoz_Name = siDb.LINK_FOR_OTOZ_NAME;
                    ZoLastDays = siDb.ZoLastDays;
                    LinkForZo_Isn = siDb.LINK_FOR_ZO_ISN;
                    LinkForZo_Name = siDb.LINK_FOR_ZO_NAME;
                    LinkForForward_Isn = siDb.LINK_FOR_FORWARD_ISN;
                    LinkForForward_Name = siDb.LINK_FOR_FORWARD_NAME;
                    CurrentOrgName = siDb.CurrentOrgName;
                    CurrentOrgUnp = siDb.CurrentOrgUnp;
                    UnloadAppealWithQuery = siDb.UnloadAppealWithQuery;
                    DeleteFilesAfterReg = siDb.DeleteFilesAfterReg;
                    AddNameBeforeOrgName = siDb.AddNameBeforeOrgName;
                    AddAnonimComradeToSed = siDb.AddAnonimComradeToSed;
                    AnonimComradeFio = siDb.AnonimComradeFio;
                    KeepAnonimFlagToRc = siDb.KeepAnonimFlagToRc;
                    SelectMainCardFlag = siDb.SelectMainCard;
                    GetAppealAsPdf = siDb.GetAppealAsPdf;
                }
            }

            // This is cleared after all the assignments above, so whatever their setters did to
            // the flag is overridden and a freshly loaded organization starts unmodified.
            GotChanges = false;
        }

        private void SaveSettingsInDB()
        {
            using (var dbIpo = DCC.Get())
            {
                // First, not FirstOrDefault: if the row is gone, the save throws instead of
                // silently doing nothing.
                var siDb = dbIpo.DB_Organizations.First(x => x.Id == OC_SelectedOrg.Id);
                var sysSettings = dbIpo.Table_AppSystemItems.FirstOrDefault();
                sysSettings.SoUrl = OgBaseUrl;
                siDb.SoToken = OgSecretId;

                // Accepts whole numbers from 6 to 600. Example: "5" and "abc" both become 180,
                // while "600" is kept. The bound text is rewritten so the page shows the value
                // that is actually stored.
                if (!int.TryParse(AppealDownloadInterval, out var AppealDownloadIntervalValue) || AppealDownloadIntervalValue <= 5 || AppealDownloadIntervalValue > 600)
                {
                    AppealDownloadIntervalValue = 180;
                    AppealDownloadInterval = AppealDownloadIntervalValue.ToString();
                }

                siDb.CheckNewAppealsPauseSec = AppealDownloadIntervalValue;
                siDb.DELIVERY_KIND_ISN = DeliveryKindIsn;
                siDb.DELIVERY_KIND_NAME = DeliveryKindName;
                siDb.SO_ADDR_DUE = SoAddrDue;
                siDb.SO_ADDR_NAME = SoAddrName;
                siDb.NewOrgVertexDCode = NewOrgVertexDCode;
                siDb.NewOrgVertexName = NewOrgVertexName;
                siDb.LINK_FOR_OTOZ_ISN = LinkForOtoz_Isn;
                siDb.LINK_FOR_OTOZ_NAME = LinkForOtoz_Name;
                siDb.ZoLastDays = ZoLastDays;
                siDb.LINK_FOR_ZO_ISN = LinkForZo_Isn;
                siDb.LINK_FOR_ZO_NAME = LinkForZo_Name;
                siDb.CurrentOrgName = CurrentOrgName;
                siDb.CurrentOrgUnp = CurrentOrgUnp;
                siDb.LINK_FOR_FORWARD_ISN = LinkForForward_Isn;
                siDb.LINK_FOR_FORWARD_NAME = LinkForForward_Name;

                siDb.DeleteFilesAfterReg = DeleteFilesAfterReg;
                siDb.AddNameBeforeOrgName = AddNameBeforeOrgName;
                siDb.UnloadAppealWithQuery = UnloadAppealWithQuery;

                siDb.AddAnonimComradeToSed = AddAnonimComradeToSed;
                siDb.AnonimComradeFio = AnonimComradeFio;
                siDb.KeepAnonimFlagToRc = KeepAnonimFlagToRc;
                siDb.SelectMainCard = SelectMainCardFlag;
                siDb.GetAppealAsPdf = GetAppealAsPdf;

                // Only the UnloadAppealWithQuery value goes to the trace log; the other fields are
                // not logged.
                Trace__Logger.Instance.Write($"Сохранение настроек: {nameof(UnloadAppealWithQuery)} -> {UnloadAppealWithQuery}", nameof(SaveSettingsInDB));
                // One SaveChanges commits the organization row and the system-settings row
                // together.
                dbIpo.SaveChanges();
            }
        }

        /// <summary>
        /// This reloads the same fields as RefreshOrgSettings from the same two rows. The reload is
        /// skipped when AppVariables.ActiveIpoConnectionString is empty, but GotChanges is cleared
        /// in either case.
        /// </summary>
        protected override async Task UndoSettingsAsync()
        {
            if (!string.IsNullOrEmpty(AppVariables.ActiveIpoConnectionString))
            {
                using (var db = DCC.Get())
                {
                    db.DisableProxiesAndLazyLoading();
                    // First throws if the selected organization's row has been removed, so an undo
                    // does not leave half-loaded values.
                    var siDb = db.DB_Organizations.First(x => x.Id == OC_SelectedOrg.Id);
                    var sysSettings = db.Table_AppSystemItems.FirstOrDefault();
                    OgBaseUrl = sysSettings.SoUrl;

                    OgClientId = siDb.SoClientId;
                    OgSecretId = siDb.SoToken;
                    AppealDownloadInterval = siDb.CheckNewAppealsPauseSec.ToString();
                    DeliveryKindIsn = siDb.DELIVERY_KIND_ISN;
                    DeliveryKindName = siDb.DELIVERY_KIND_NAME;
                    SoAddrDue = siDb.SO_ADDR_DUE;
                    SoAddrName = siDb.SO_ADDR_NAME;
                    NewOrgVertexDCode = siDb.NewOrgVertexDCode;
                    NewOrgVertexName = siDb.NewOrgVertexName;
                    LinkForOtoz_Isn = siDb.LINK_FOR_OTOZ_ISN;
                    LinkForOtoz_Name = siDb.LINK_FOR_OTOZ_NAME;
                    ZoLastDays = siDb.ZoLastDays;
                    LinkForZo_Isn = siDb.LINK_FOR_ZO_ISN;
                    LinkForZo_Name = siDb.LINK_FOR_ZO_NAME;
                    LinkForForward_Isn = siDb.LINK_FOR_FORWARD_ISN;
                    LinkForForward_Name = siDb.LINK_FOR_FORWARD_NAME;
                    CurrentOrgName = siDb.CurrentOrgName;
                    CurrentOrgUnp = siDb.CurrentOrgUnp;
                    UnloadAppealWithQuery = siDb.UnloadAppealWithQuery;
                    DeleteFilesAfterReg = siDb.DeleteFilesAfterReg;
                    AddNameBeforeOrgName = siDb.AddNameBeforeOrgName;
                    AddAnonimComradeToSed = siDb.AddAnonimComradeToSed;
                    AnonimComradeFio = siDb.AnonimComradeFio;
                    KeepAnonimFlagToRc = siDb.KeepAnonimFlagToRc;
                    SelectMainCardFlag = siDb.SelectMainCard;
                    GetAppealAsPdf = siDb.GetAppealAsPdf;
                }
            }

            GotChanges = false;
            await Task.Delay(10);
        }
    }
    #endregion

    #region Clear_Mode
    partial class Vm_3_SettingsForOrg
    {
        /// <summary>
        /// Empties the list only. The selection, the loaded fields and the header text are left as
        /// they are.
        /// </summary>
        public void Clear_Mode() => OC_Orgs.Clear();
    }
    #endregion

    #region IDataErrorInfo
    partial class Vm_3_SettingsForOrg
    {
        /// <summary>
        /// Validates three fields and returns null for every other column. A non-null message marks
        /// the field as invalid.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                string msg = null;
                switch (columnName)
                {
                    case nameof(OgBaseUrl):
                        CheckNull(OgBaseUrl, ref columnName, ref msg);
                        break;
                    case nameof(OgClientId):
                        CheckNull(OgClientId, ref columnName, ref msg);
                        break;
                    case nameof(OgSecretId):
                        CheckNull(OgSecretId, ref columnName, ref msg);
                        break;
                    default:
                        break;
                }
                // Raised on every lookup, so anything bound to IsHaveValidationErrors re-reads it
                // after the error set has been updated.
                OnPropertyChanged(nameof(IsHaveValidationErrors));
                return msg;
            }
        }

        /// <summary>
        /// A null client id records an error for the column, and any value removes it. Empty and
        /// all-zero Guids count as present.
        /// </summary>
        private void CheckNull(Guid? value, ref string columnName, ref string msg)
        {
            if (value == null)
            {
                msg = "error";
                AddValidationError(columnName, msg);
            }
            else
                RemoveValidationError(columnName);
        }

        /// <summary>
        /// A value made only of whitespace counts as empty here, whereas CheckRequired and
        /// CheckSoConnectionAsync use IsNullOrEmpty. So "  " is flagged by this check but passes
        /// those two.
        /// </summary>
        private void CheckNull(string value, ref string columnName, ref string msg)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                msg = "error";
                AddValidationError(columnName, msg);
            }
            else
                RemoveValidationError(columnName);
        }
    }
    #endregion
}
