/*
 * Backs the licence page. OnShow reads the stored licence, decides its status, and lists the
 * licence organizations with their user counts along with the database organizations missing from
 * the licence. It then applies the name filter. Loading a file and reactivating both go through
 * Activate, which stores the licence. On success Activate lifts the licence lock and shows the
 * page again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using EdExtensions;
using EdWpfPack;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Picks;
using Newtonsoft.Json;

namespace IPO_SO
{
    /// <summary>
    /// Лицензия: загрузка файла лицензии, активация, повторная активация и организации лицензии
    /// </summary>
    internal sealed class Vm_2_Licence : BaseSettingsVM, IOnShow
    {
        /// <summary>Организации лицензии (с фильтром)</summary>
        public ObservableCollection<LicOrgInfo> LicOrgs { get; } = new ObservableCollection<LicOrgInfo>();

        /// <summary>Организации БД, которых нет в лицензии</summary>
        public ObservableCollection<LicOrgInfo> NotInLicOrgs { get; } = new ObservableCollection<LicOrgInfo>();

        /// <summary>
        /// Holds all organizations of the current licence; LicOrgs is the filtered view of this
        /// list.
        /// </summary>
        List<LicOrgInfo> _licItems = new List<LicOrgInfo>();

        string _Field_OrgsFilter; public string Field_OrgsFilter { get => _Field_OrgsFilter; set => SetPropertyCustom(ref _Field_OrgsFilter, value); }
        string _Field_LicenseBugs; public string Field_LicenseBugs { get => _Field_LicenseBugs; set => SetPropertyCustom(ref _Field_LicenseBugs, value); }
        string _Field_LicenseBugsFix; public string Field_LicenseBugsFix { get => _Field_LicenseBugsFix; set => SetPropertyCustom(ref _Field_LicenseBugsFix, value); }
        string _Field_WarningText; public string Field_WarningText { get => _Field_WarningText; set => SetPropertyCustom(ref _Field_WarningText, value); }

        ICommand _LoadLicenseCommand;
        public ICommand LoadLicenseCommand => _LoadLicenseCommand ?? (_LoadLicenseCommand = new EdRelayCommand(x => LoadLicense(), x => !Busy));

        public void OnShow()
        {
            // Starting from empty lists stops repeated shows from adding organizations twice.
            Clear_Mode();
            try
            {
                bool stored;
                using (var db = DCC.Get())
                    stored = db.Table_IPO_Licenses.Any();
                var lic = stored ? LicenseRepo.GetLicenseKey() : null;
                // Status by precedence: no stored row means no licence, and a stored row whose key
                // cannot be read means broken integrity. An expiry earlier than now means invalid;
                // otherwise the licence is valid.
                var status = !stored ? LicStatusForActivation.Лицензия_отсутствует
                    : lic == null ? LicStatusForActivation.Нарушена_целостность_файла_лицензии
                    : lic.Pelf.Expired < DateTime.Now ? LicStatusForActivation.Недействительна
                    : LicStatusForActivation.Действительна;
                // Only a readable licence has organizations to show, and filling them may lower
                // valid to partly valid.
                if (lic != null) status = FillOrgs(lic, status);
                // The expiry date is appended only when the key was read.
                Field_WarningText = status.GetDescription() + (lic == null ? string.Empty : $". Срок действия: {lic.Pelf.Expired:d}");
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(OnShow));
                // On error the message replaces the status text, and the lists stay cleared or
                // partly filled.
                Field_WarningText = ex.GetRootMessage();
            }
            RefreshFilter();
            // Значения, заданные при загрузке, изменениями не считаются.
            GotChanges = false;
        }

        /// <summary>Сведения об организациях лицензии и БД; превышение числа пользователей - частичная действительность</summary>
        LicStatusForActivation FillOrgs(AppLicense lic, LicStatusForActivation status)
        {
            lic.Pelf.FillParents();
            var usedPerOrg = DB_Organization_Repo.GetActiveUsersCountPerOrg();
            foreach (var li in lic.Pelf.Items)
            {
                // Organizations with no active users in the database get 0.
                li.UsersCountInDb = usedPerOrg.TryGetValue(li.clientId, out int c) ? c : 0;
                li.ParentUserCount = lic.Pelf.GetUsersCount(li.clientId);
                // Flags an item when the active users counted with parents under its parent exceed
                // the licensed count, for example 12 active against 10 licensed.
                li.LockUsrsBug = DB_Organization_Repo.GetActiveUsersWithParentsCount(li.parentClientId) > li.ParentUserCount;
            }
            _licItems = lic.Pelf.Items;

            var bugs = _licItems.Where(x => x.LockUsrsBug).Select(x => x.orgName).ToArray();
            if (bugs.Any())
            {
                Field_LicenseBugs = "Количество активных пользователей превышает лицензию: " + string.Join(", ", bugs);
                Field_LicenseBugsFix = "Удалите (отключите) лишних пользователей в разделе ПОЛЬЗОВАТЕЛИ либо приобретите недостающие лицензии, затем нажмите \"Обновить\".";
                // Only a fully valid status is lowered; an expired or broken one stays as it is.
                if (status == LicStatusForActivation.Действительна) status = LicStatusForActivation.Действительна_частично;
            }

            using (var db = DCC.Get())
                foreach (var o in db.DB_Organizations.ToArray().Where(o => !_licItems.Any(x => x.clientId == o.SoClientId && x.orgName.EqualsIgnoreCase(o.OrgName))))
                    NotInLicOrgs.Add(new LicOrgInfo { orgName = o.OrgName, clientId = o.SoClientId, parentClientId = o.ParentClientId, LockNoInLic = true,
                        UsersCountInDb = usedPerOrg.TryGetValue(o.SoClientId, out int c) ? c : 0 });
            return status;
        }

        void RefreshFilter()
        {
            LicOrgs.Clear();
            // An empty filter shows every licence organization; otherwise only names containing
            // the text are shown, case ignored.
            foreach (var li in _licItems.Where(x => string.IsNullOrEmpty(Field_OrgsFilter) || x.orgName.ContainsIgnoreCase(Field_OrgsFilter)))
                LicOrgs.Add(li);
        }

        /// <summary>Загрузка файла лицензии (IpoSoLicenseFile) и её активация</summary>
        void LoadLicense()
        {
            var ofd = new Microsoft.Win32.OpenFileDialog { Filter = $"Файл лицензии (*{PicksConsts.IPO_SO_LICENSE_FILE_EXT})|*{PicksConsts.IPO_SO_LICENSE_FILE_EXT}" };
            if (ofd.ShowDialog() != true) return;
            Activate(() =>
            {
                // If the file deserializes to null, Decrypt receives nulls; read and parse errors
                // end in Activate's catch.
                var lf = JsonConvert.DeserializeObject<IpoSoLicenseFile>(File.ReadAllText(ofd.FileName));
                return LicManager.Decrypt(lf?.Key, lf?.Data);
            });
        }

        /// <summary>Повторная активация сохранённой в БД лицензии</summary>
        public void ReactivateLicense() => Activate(LicenseRepo.GetLicenseKey);

        void Activate(Func<AppLicense> getLicense)
        {
            Busy = true;
            try
            {
                var lic = getLicense();
                // A null licence means the key was rejected. When SetLicense returns false,
                // nothing is shown here.
                if (lic == null)
                    "Лицензия не прошла проверку: лицензионный ключ не принят.".ShowError("Ошибка активации лицензии");
                else if (LicenseRepo.SetLicense(lic))
                {
                    // Lifting glockL lets list refreshes load data again.
                    DatabaseLogic.glockL = false;
                    Notificator.ShowNotify(NotificationType.Success, "Лицензия активирована");
                    // The page is rebuilt from the stored licence, and the available modes are
                    // recomputed.
                    OnShow();
                    MyMainWindow.Instance?._vm.UpdateModesByUserRights();
                }
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(Activate));
                ex.GetRootMessage().ShowError("Ошибка активации лицензии");
            }
            // Busy is reset after success, rejection and error alike.
            Busy = false;
        }

        public void Clear_Mode()
        {
            _licItems = new List<LicOrgInfo>();
            LicOrgs.Clear();
            NotInLicOrgs.Clear();
            Field_LicenseBugs = Field_LicenseBugsFix = Field_WarningText = null;
        }

        public override void OnPropertyChanged([CallerMemberName] string callerProperty = "")
        {
            base.OnPropertyChanged(callerProperty);
            // Every filter change rebuilds the visible list.
            if (callerProperty == nameof(Field_OrgsFilter)) RefreshFilter();
        }
    }
}
