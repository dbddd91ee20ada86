/*
 * View model of the users screen: it loads organisations and users from the database through DCC,
 * wraps them in IpoOrgVm and IpoUserVM, and checks user additions and restores against the licence
 * held in LicManager.AL. OnShow reloads the licence, then RefreshOrgsList fills OC_Orgs and picks
 * the selected organisation. Changing OC_SelectedOrg, FilterValue or ShowDeleted runs
 * OnPropertyChanged, which reloads UserList, rebuilds the header title and recomputes the free and
 * total licence places. The add, delete and restore commands change ipo_users and then repeat the
 * refresh and count steps. CanLeaveMode refuses to leave while active users exceed the licence.
 */
using EdExtensions;
using EdWpfPack;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using LinqKit;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace IPO_SO
{
    internal sealed class Vm_66_Users : BaseModeVm, IOnShow
    {
        #region props
        public ObservableCollection<IpoUserVM> UserList { get; set; } = new ObservableCollection<IpoUserVM>();
        bool NeedToCheckUsersCount { get; set; }
        /// <summary>
        /// Reloads the licence into LicManager.AL before anything else reads it. The flag is raised
        /// when the licence's total user count is below the non-deleted entries already in
        /// UserList, e.g. limit 10 with 11 entries; DeleteUserCommand reads it later.
        /// RefreshOrgsList runs last, and its choice of organisation drives the user-list reload.
        /// </summary>
        public void OnShow()
        {
            var tmp = LicenseRepo.GetLicenseKey();
            LicManager.AL = tmp;
            if(LicManager.AL.Pelf.UsersCount < UserList.Count(x => !x.IsDeleted))
                NeedToCheckUsersCount = true;
            RefreshOrgsList();
        }
        #endregion

        #region commands
        ICommand _ShowAllUsersCommand;
        /// <summary>
        /// Clearing the selected organisation fires OnPropertyChanged, which reloads users of all
        /// organisations and recomputes counts against the licence total.
        /// </summary>
        public ICommand ShowAllUsersCommand => _ShowAllUsersCommand ?? (_ShowAllUsersCommand = new EdRelayCommand(x => OC_SelectedOrg = null, x => !Busy && OC_SelectedOrg != null));

        ICommand _RefreshDataCommand;
        public ICommand RefreshDataCommand => _RefreshDataCommand ?? (_RefreshDataCommand = new EdRelayCommand(x => RefreshUsersList(), x => !Busy));

        ICommand _AddUserCommand;
        /// <summary>
        /// Enabled only for an unlocked selected organisation with free places (SelectedOrgEstCount
        /// above 0). Before the editor opens, it re-counts that organisation's own non-deleted
        /// users in the database against the licence limit for its ClientId, e.g. a limit of 3 with
        /// 3 users stops here.
        /// </summary>
        public ICommand AddUserCommand => _AddUserCommand ?? (_AddUserCommand = new EdRelayCommand(x =>
        {
            if (!DCC.IsReady())
            {
                EdMessa.ShowStop("Подключение к БД ИПО_СО не настроено.", "Стоп");
                return;
            }
            var maxCount = LicManager.AL.Pelf.GetUsersCount(OC_SelectedOrg.ClientId);
            int curCount = 0;
            using (var db = DCC.Get())
            {
                db.DisableProxiesAndLazyLoading();
                curCount = db.DB_IpoUsers.Count(y=>y.OwnerOrg.Id == OC_SelectedOrg.Id && y.IsDeleted == false);
            }
            if (curCount >= maxCount)
            {
                EdMessa.ShowStop($"Достигнут лимит количества пользователей согласно лицензии ({maxCount}).", "Стоп");
                return;
            }
            // A null user id opens the editor for a new user in the selected organisation; the
            // list and counts are refreshed only when the dialog returns true.
            var usrWin = new UserEditorWindow(MyMainWindow.Instance, null, OC_SelectedOrg.Id);
            if (usrWin.ShowDialog() == true)
            {
                RefreshUsersList();
                CalcOrgUsersCount(OC_SelectedOrg);
            }
        }, x => OC_SelectedOrg != null && !OC_SelectedOrg.LockFlag && SelectedOrgEstCount > 0));

        ICommand _EditUserCommand;
        public ICommand EditUserCommand => _EditUserCommand ?? (_EditUserCommand = new EdRelayCommand(x =>
        {
            // Editing leaves the user counts as they were, so only the list is reloaded.
            var usrWin = new UserEditorWindow(MyMainWindow.Instance, SelectedUser.Id, SelectedUser.OrgId);
            if (usrWin.ShowDialog() == true)
                RefreshUsersList();
        }, x => SelectedUser != null && !SelectedUser.IsDeleted));

        ICommand _DeleteUserCommand;
        /// <summary>
        /// The online check comes before the confirmation, so an active session blocks deletion
        /// outright. Deletion is logical: the row stays with IsDeleted set to 1, which lets
        /// RestoreUserCommand undo it.
        /// </summary>
        public ICommand DeleteUserCommand => _DeleteUserCommand ?? (_DeleteUserCommand = new EdRelayCommand(async x =>
        {
            bool isActive = UserActivitySpy.IsUserOnline(SelectedUser.Id);

            if (isActive)
            {
                EdMessa.ShowWarning("Удаление невозможно - сессия пользователя активна.", "Внимание");
                return;
            }
            if (EdMessa.IsAgree($"Удалить пользователя {SelectedUser.FIO}?", "Запрос", System.Windows.Forms.MessageBoxIcon.Question))
            {
                using (var db = DCC.Get())
                {
                    var sql =
                        @"update ipo_users set IsDeleted=1 where id={0}";
                    await db.Database.ExecuteSqlCommandAsync(sql, SelectedUser.Id);
                    DB_UserLog_Repo_Wrapper.Add(db, $"Удалён (логически) пользователь {SelectedUser.IpoLogin}.", UserLogKind.JustInformation);
                }
                RefreshUsersList();
                CalcOrgUsersCount(OC_SelectedOrg);
                Notificator.ShowNotify(NotificationType.Success, "Пользователь успешно удалён.");
            }
            
            // This check runs whether or not the deletion was confirmed, and only with an
            // organisation selected (a database owner may have none). The flag is cleared only
            // when CanExtendUserList returns false, that is, when the count is no longer above the
            // licence. Mode rights are then recalculated.
            if (NeedToCheckUsersCount && OC_SelectedOrg != null)
            {
                if (!CanExtendUserList(OC_SelectedOrg.ClientId))
                {
                    MyMainWindow.Instance?._vm.UpdateModesByUserRights();
                    NeedToCheckUsersCount = false;
                }
            }
        }, x => SelectedUser != null && !SelectedUser.IsDeleted));

        /// <summary>
        /// Counts non-deleted entries in the loaded UserList, which follows the current filter and
        /// organisation selection, e.g. a client limit of 5 with 6 listed gives true.
        /// </summary>
        private bool CanExtendUserList(System.Guid clientId)
        {
            int maxCount = LicManager.AL.Pelf.GetUsersCount(clientId);
            return maxCount<UserList.Count(x=>!x.IsDeleted);
        }

        ICommand _RestoreUserCommand;
        /// <summary>
        /// The limit check uses the repository count for the user's own client id and stops at
        /// equality, e.g. 4 active against a limit of 4. Any exception, from the count or from the
        /// update, is shown by its root message.
        /// </summary>
        public ICommand RestoreUserCommand => _RestoreUserCommand ?? (_RestoreUserCommand = new EdRelayCommand(async x =>
        {
            try
            {
                var activeCnt = DB_Organization_Repo.GetActiveUsersWithParentsCount(SelectedUser.OrgClientId);
                var orgUsersCntByLic = LicManager.AL.Pelf.GetUsersCount(SelectedUser.OrgClientId);
                if (activeCnt >= orgUsersCntByLic)
                {
                    EdMessa.ShowStop($"Достигнут лимит количества пользователей согласно лицензии ({orgUsersCntByLic}).", "Стоп");
                    return;
                }
                if (EdMessa.IsAgree($"Восстановить пользователя {SelectedUser.FIO}?", "Запрос", System.Windows.Forms.MessageBoxIcon.Question))
                {
                    using (var db = DCC.Get())
                    {
                        var sql =
                            @"update ipo_users set IsDeleted=0 where id={0}";
                        await db.Database.ExecuteSqlCommandAsync(sql, SelectedUser.Id);
                        DB_UserLog_Repo_Wrapper.Add(db, $"Восстановлен пользователь {SelectedUser.IpoLogin}", UserLogKind.JustInformation);
                    }
                    RefreshUsersList();
                    CalcOrgUsersCount(OC_SelectedOrg);
                }
            }
            catch (Exception ex)
            {
                EdMessa.ShowError(ex.GetRootMessage(), "Ошибка");
            }
        }, x => SelectedUser != null && SelectedUser.IsDeleted && SelectedOrgEstCount>0));

        

        ICommand _SelectOrgCommand;
        public ICommand SelectOrgCommand => _SelectOrgCommand ?? (_SelectOrgCommand = new EdRelayCommand(x =>
        {
            // This command has no enable condition, so an empty organisation list is handled here.
            if (OC_Orgs.Count == 0)
            {
                EdMessa.ShowInfo("Отсутствуют организации для выбора.", "Информация");
                return;
            }
            // The dialog receives the current organisation id, or null when none is selected; only
            // a true result changes the selection, which then starts the reload chain.
            OrgSelectorWindow osw = new OrgSelectorWindow(OC_Orgs, OC_SelectedOrg?.Id);
            if (osw.ShowDialog() == true)
            {
                OC_SelectedOrg = osw.SelectedOrg;
            }
        }));

        ICommand _ClearSelectedOrgCommand;
        public ICommand ClearSelectedOrgCommand => _ClearSelectedOrgCommand ?? (_ClearSelectedOrgCommand = new EdRelayCommand(x => { OC_SelectedOrg = null; }, _ => OC_SelectedOrg != null ));

        IpoOrgVm _OC_SelectedOrg; public IpoOrgVm OC_SelectedOrg { get => _OC_SelectedOrg;  set => SetPropertyCustom(ref _OC_SelectedOrg, value); }
        /// <summary>
        /// SelectedOrgEstCount holds the free licence places and SelectedOrgAllCount the licence
        /// total; CalcOrgUsersCount and CountBy write both.
        /// </summary>
        int _SelectedOrgEstCount; public int SelectedOrgEstCount { get => _SelectedOrgEstCount; set => SetPropertyCustom(ref _SelectedOrgEstCount, value); }
        int _SelectedOrgAllCount; public int SelectedOrgAllCount { get => _SelectedOrgAllCount; set => SetPropertyCustom(ref _SelectedOrgAllCount, value); }
        bool _IsSelectedOrgLocked; public bool IsSelectedOrgLocked { get => _IsSelectedOrgLocked; set => SetPropertyCustom(ref _IsSelectedOrgLocked, value); }
        string _OrgHeaderTitle; public string OrgHeaderTitle { get => _OrgHeaderTitle; set => SetPropertyCustom(ref _OrgHeaderTitle, value); }

        /// <summary>
        /// The header shows the database count of non-deleted users next to how many are listed,
        /// e.g. 12 in the database and 5 shown gives [12] / [5]. It reads UserList.Count, so it
        /// must run after RefreshUsersList.
        /// </summary>
        private void SetOrgHeaderTitle(IpoOrgVm org)
        {
            int curCount = 0;
            if (org != null)
            {
                using (var db=DCC.Get())
                {
                    curCount = db.DB_IpoUsers.Count(x => !x.IsDeleted && x.OwnerOrg.Id == OC_SelectedOrg.Id);
                }
            }
            else
            {
                using (var db = DCC.Get())
                {
                    curCount = db.DB_IpoUsers.Count(x => !x.IsDeleted);
                }
            }
            OrgHeaderTitle = $"ПОЛЬЗОВАТЕЛИ [{curCount}] / отображено [{UserList.Count}]";
        }
        /// <summary>
        /// FilterKind 0 matches a substring of the login or full name, and 1 matches the whole
        /// value; any other value adds no text condition.
        /// </summary>
        int _FilterKind; public int FilterKind { get => _FilterKind; set => SetPropertyCustom(ref _FilterKind, value); }
        string _FilterValue; public string FilterValue { get => _FilterValue; set => SetPropertyCustom(ref _FilterValue, value); }
        bool _ShowDeleted; public bool ShowDeleted { get => _ShowDeleted; set => SetPropertyCustom(ref _ShowDeleted, value); }
        ICommand _ClearFilterCommand; public System.Windows.Input.ICommand ClearFilterCommand => _ClearFilterCommand ?? (_ClearFilterCommand = new EdWpfPack.EdRelayCommand(x => { FilterValue = null; }, x => !string.IsNullOrEmpty(FilterValue)));
        /// <summary>
        /// Enabled with no organisation or with an unlocked one; the window receives the selection,
        /// which may be null.
        /// </summary>
        ICommand _UserAccountingCommand; public ICommand UserAccountingCommand => _UserAccountingCommand ?? (_UserAccountingCommand = new EdRelayCommand(x => {
            try
            { 
                var uaw = new UserAccountingWindow(OC_SelectedOrg);
                uaw.ShowDialog();
            }
            catch (Exception ex)
            {
                EdMessa.ShowError(ex.GetRootMessage(), "Ошибка");
            }
        }, x => (OC_SelectedOrg==null || OC_SelectedOrg!=null && !OC_SelectedOrg.LockFlag)));
        #endregion

        #region fields
        IpoUserVM _SelectedUser;
        public IpoUserVM SelectedUser { get => _SelectedUser; set => SetPropertyCustom(ref _SelectedUser, value); }
        /// <summary>
        /// Null until RefreshOrgsList runs. SelectOrgCommand and CalcOrgUsersCount read it, so
        /// OnShow must come before them.
        /// </summary>
        public List<IpoOrgVm> OC_Orgs;
        #endregion               

        #region methods
        /// <summary>
        /// Loads all organisations and all users once and builds each wrapper in memory, so the
        /// per-organisation counts need no further queries.
        /// </summary>
        public void RefreshOrgsList()
        {
            OC_Orgs = new List<IpoOrgVm>();
            using (var db = DCC.Get())
            {
                db.DisableProxiesAndLazyLoading();
                var alldbOrgs = db.DB_Organizations.ToArray();
                var alldbUsrs = db.DB_IpoUsers.ToArray();
                foreach (var orgInDb in alldbOrgs)
                {
                    // создаём orgWrap и присваиваем в обертку свойства
                    var orgWrap = new IpoOrgVm(orgInDb.Id);
                    orgWrap.Name = orgInDb.OrgName;
                    orgWrap.ClientId = orgInDb.SoClientId;
                    orgWrap.ParentClientId = orgInDb.ParentClientId;
                    // An organisation whose client id equals its parent's is a head organisation
                    // and gets an empty parent name; otherwise the name is looked up among the
                    // loaded rows and stays null when the parent is absent.
                    orgWrap.ParentName = orgInDb.SoClientId == orgInDb.ParentClientId ? string.Empty : alldbOrgs.FirstOrDefault(x=>x.SoClientId==orgInDb.ParentClientId)?.OrgName;
                    orgWrap.LockFlag = orgInDb.LockFlag;
                    // Licence places come from the licence item with this client id, or 0 when the
                    // licence lists none.
                    orgWrap.UsersTotal = LicManager.AL.Pelf.Items.FirstOrDefault(x => x.clientId == orgInDb.SoClientId)?.usersCount ?? 0;
                    orgWrap.UsersUsed = alldbUsrs.Count(x => !x.IsDeleted && x.OwnerOrg.Id == orgWrap.Id).ToString();

                    OC_Orgs.Add(orgWrap);
                }
            }

            // The database owner sees all organisations, and any other user is tied to their own
            // organisation. Assigning here starts the user-list reload through OnPropertyChanged.
            if (DatabaseLogic.CurrentUserIsDbOwner)
                OC_SelectedOrg = null;
            else
                OC_SelectedOrg = OC_Orgs.FirstOrDefault(x => x.Id == DatabaseLogic.CurrentUser.OrgId);
        }
        /// <summary>
        /// The list is cleared first, so a missing connection leaves it empty rather than showing
        /// stale rows.
        /// </summary>
        public void RefreshUsersList()
        {
            UserList.Clear();
            if (!DCC.IsReady())
            {
                EdMessa.ShowStop("Подключение к БД ИПО_СО не настроено", "Стоп");
                return;
            }
            using (var db = DCC.Get())
            {
                // A LinqKit predicate that starts as always-true, with conditions chained onto it
                // by And.
                var predicate = PredicateBuilder.New<DB_IpoUser>(x => true);
                if (OC_SelectedOrg != null)
                    predicate = predicate.And(x => x.OwnerOrg.Id == OC_SelectedOrg.Id);
                if (ShowDeleted == false)
                    predicate.And(x => !x.IsDeleted);
                if (!string.IsNullOrEmpty(FilterValue))
                {
                    if (FilterKind == 0)
                        predicate = predicate.And(x => x.Login.Contains(FilterValue) || x.FIO.Contains(FilterValue));
                    if (FilterKind == 1)
                        predicate = predicate.And(x => x.Login.Equals(FilterValue, StringComparison.OrdinalIgnoreCase) || x.FIO.Equals(FilterValue, StringComparison.OrdinalIgnoreCase));
                }
                // Organisations are loaded in full so each user's owner can be found in memory.
                var alldbUsrs = db.DB_IpoUsers.Where(predicate).ToArray();
                var alldbOrgs = db.DB_Organizations.ToArray();
                foreach (var usr in alldbUsrs)
                {
                    // First throws when a user's owner is not among the loaded organisations.
                    var org = alldbOrgs.First(x => x.Id == usr.OwnerOrg.Id);
                    var usrWrap = new IpoUserVM(usr.Id);
                    usrWrap.OrgId = org.Id;
                    usrWrap.OrgClientId = org.SoClientId;
                    usrWrap.OrgName = org.OrgName;
                    usrWrap.IsDeleted = usr.IsDeleted;

                    usrWrap.ServerLogin = usr.ServerLogin;
                    usrWrap.IpoLogin = usr.Login;
                    usrWrap.FIO = usr.FIO;
                    usrWrap.R10_OutboxAccess = usr.R10_OutboxAccess;
                    usrWrap.R20_OutboxAccessDocsByUser = usr.R20_OutboxAccessDocsByUser;
                    usrWrap.R30_InboxAccess = usr.R30_InboxAccess;
                    usrWrap.R40_InboxAccessDocsByUser = usr.R40_InboxAccessDocsByUser;
                    usrWrap.R50_InboxAccessCanReceive = usr.R50_InboxAccessCanReceive;
                    usrWrap.R60_IS_TECHNOLOG = usr.R60_IsTechnolog;

                    UserList.Add(usrWrap);
                }
            }
        }

        /// <summary>
        /// Checks nothing during shutdown or when no licence is loaded. Otherwise it counts
        /// non-deleted users of unlocked organisations, first against the licence total (e.g. 11
        /// against 10 denies), then against each licence item's client limit; the first breach
        /// found becomes denyReason.
        /// </summary>
        public override bool CanLeaveMode(out string denyReason)
        {
            if (!AppVariables.ShutingDown)
            {
                if (LicManager.AL?.Pelf != null)
                {
                    using (var db = DCC.Get())
                    {
                        db.DisableProxiesAndLazyLoading();
                        var allUsers = db.DB_IpoUsers.Where(x => !x.IsDeleted && x.OwnerOrg.LockFlag == false).ToArray();
                        if (allUsers.Length > LicManager.AL.Pelf.UsersCount)
                        {
                            denyReason = $"Количество активных пользователей: {allUsers.Length} превышаетет количество пользователей в лицензии: {LicManager.AL.Pelf.UsersCount}." +
                                $"\r\nДля продолжения работы необходимо удалить пользователей в соответствии с лицензией либо приобрести недостающие лицензии.";
                            return false;
                        }
                        foreach (var item in LicManager.AL.Pelf.Items)
                        {
                            var maxUserCountFromLic = LicManager.AL.Pelf.GetUsersCount(item.clientId);
                            // Only users whose own organisation carries this client id are counted
                            // here.
                            var allUsersAtOrg = allUsers.Count(x => x.OwnerOrg.SoClientId == item.clientId);
                            if (allUsersAtOrg > maxUserCountFromLic)
                            {
                                denyReason = $"Количество активных пользователей ({allUsersAtOrg}) организации '{item.orgName}' превышаетет количество пользователей в лицензии {maxUserCountFromLic}. " +
                                    $"Удалите/отключите пользователей чтобы продолжить работать с программой.";
                                return false;
                            }
                        }
                    }
                }
            }

            denyReason = null;
            return true;
        }

        /// <summary>
        /// Called when the view is hidden; only the list is cleared, while the selection and
        /// filters stay.
        /// </summary>
        public void Clear_Mode()
        {
            UserList.Clear();
        }
        #endregion

        #region IPropertyChanged
        /// <summary>
        /// Each watched property runs the same three steps in this order: reload UserList, rebuild
        /// the header (which reads UserList.Count), then recompute free and total places.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string callerMemberName = "")
        {
            base.OnPropertyChanged(callerMemberName);
            switch (callerMemberName)
            {
                case nameof(OC_SelectedOrg):
                    // Falls back to false when no organisation is selected.
                    IsSelectedOrgLocked = OC_SelectedOrg?.LockFlag ?? false;
                    RefreshUsersList();
                    SetOrgHeaderTitle(OC_SelectedOrg);
                    CalcOrgUsersCount(OC_SelectedOrg);
                    break;
                case nameof(FilterValue):
                    RefreshUsersList();
                    SetOrgHeaderTitle(OC_SelectedOrg);
                    CalcOrgUsersCount(OC_SelectedOrg);
                    break;
                case nameof(ShowDeleted):
                    RefreshUsersList();
                    SetOrgHeaderTitle(OC_SelectedOrg);
                    CalcOrgUsersCount(OC_SelectedOrg);
                    break;
                default: break;
            }
        }
        
        private void CalcOrgUsersCount(IpoOrgVm org)
        {
            // With no organisation the counts cover the whole licence, e.g. a total of 10 with 7
            // non-deleted users gives 3 free and 10 total.
            if(org == null)
            {
                using (var db = DCC.Get())
                {
                    SelectedOrgEstCount = LicManager.AL.Pelf.UsersCount - db.DB_IpoUsers.Count(x => x.IsDeleted == false);
                }
                SelectedOrgAllCount = LicManager.AL.Pelf.UsersCount;
            }
            else
            {
                // если ОО, то у неё нет лимита на создание пользователей -> считаем данные для её головной организации
                // если головной нет в таблице организаций -> считаем по её clientId из лицензии
                var orgToCount = org.ClientId == org.ParentClientId ? org : OC_Orgs.FirstOrDefault(x => x.ClientId == org.ParentClientId) ?? new IpoOrgVm(0) { ClientId = org.ParentClientId };
                // CountBy writes both count properties, setting them to 0 when the licence has no
                // item for the chosen client id.
                CountBy(orgToCount);
            }            
        }

        /// <summary>
        /// Free places are the licence item's user count minus the non-deleted users of the
        /// organisation itself and of the other unlocked organisations whose ParentClientId equals
        /// the item's parentClientId, e.g. 20 licensed, 5 own and 8 in such organisations gives 7
        /// free.
        /// </summary>
        private void CountBy(IpoOrgVm org)
        {
            using (var db = DCC.Get())
            {
                var allDbOrgs = db.DB_Organizations.ToArray();

                var orgFromLic = LicManager.AL.Pelf.Items.FirstOrDefault(x => x.clientId == org.ClientId);
                if (orgFromLic != null)
                {
                    var usedByParent = db.DB_IpoUsers.Count(x => x.IsDeleted == false && x.OwnerOrg.Id == org.Id);

                    var childsOrgsIds = allDbOrgs.Where(x => x.ParentClientId == orgFromLic.parentClientId && !x.LockFlag && x.Id != org.Id).Select(x => x.Id).ToArray();
                    var usedByChild = db.DB_IpoUsers.Where(x => childsOrgsIds.Contains(x.OwnerOrg.Id) && x.IsDeleted == false).Count();

                    SelectedOrgEstCount = (orgFromLic.usersCount - (usedByParent + usedByChild));
                    SelectedOrgAllCount = orgFromLic.usersCount;
                }

                else
                {
                    // Without a licence item no places are free, which disables both adding and
                    // restoring users.
                    SelectedOrgEstCount = 0;
                    SelectedOrgAllCount = 0;
                }
            }
        }

        #endregion

    }
}
