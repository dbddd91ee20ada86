/*
 * Backs the user settings page by editing a copy of the settings file. OnShow loads a fresh copy
 * and listens to its connection fields, and the properties read and write that copy.
 * SaveSettingsAsync applies the entered passwords, writes the file, reloads the main settings,
 * then applies the fonts and any connection changes. UndoSettingsAsync discards edits by loading
 * the file again.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Shared;

namespace IPO_SO
{
    /// <summary>
    /// Настройки пользователя (Settings.json): подключения к БД ИПО_СО и СЭД, способ подключения к СЭД,
    /// ЭЦП, шрифт, периоды списков, обновления. Правится копия файла, сохраняется через AppSettingsHelper.
    /// </summary>
    internal sealed class Vm_1_SettingsForUser : BaseSettingsVM
    {
        AppSettingsInJson _s = new AppSettingsInJson();

        /// <summary>Пароли из PasswordBox; null - пароль не менялся</summary>
        public string IpoPassword { get; set; }
        public string DeloPassword { get; set; }

        public AppSettingsConnections Connections => _s.Connections;

        /// <summary>
        /// True selects the Graf API; false selects the Direct one.
        /// </summary>
        public bool SedIsGraf { get => _s.SedIsGrafApi == DbApi.Graf; set { _s.SedIsGrafApi = value ? DbApi.Graf : DbApi.Direct; OnPropertyChanged(); } }
        public double AppFontSize { get => _s.AppFontSize; set { _s.AppFontSize = value; OnPropertyChanged(); } }
        public string AppFontName { get => _s.AppFontName; set { _s.AppFontName = value; OnPropertyChanged(); } }
        public int InsDaysPeriod { get => _s.InsDaysPeriod; set { _s.InsDaysPeriod = value; OnPropertyChanged(); } }
        public int OutsDaysPeriod { get => _s.OutsDaysPeriod; set { _s.OutsDaysPeriod = value; OnPropertyChanged(); } }
        public bool CheckForUpdates { get => _s.CheckForUpdates; set { _s.CheckForUpdates = value; OnPropertyChanged(); } }
        public string CorporateUpdatePath { get => _s.CorporateUpdatePath; set { _s.CorporateUpdatePath = value; OnPropertyChanged(); } }
        public bool EDS_CheckSosOnStart { get => _s.EDS_CheckSosOnStart; set { _s.EDS_CheckSosOnStart = value; OnPropertyChanged(); } }
        public bool EDS_DenySendSigns { get => _s.EDS_DenySendSigns; set { _s.EDS_DenySendSigns = value; OnPropertyChanged(); } }
        public bool EDS_VerifyIncoming { get => _s.EDS_VerifyIncoming; set { _s.EDS_VerifyIncoming = value; OnPropertyChanged(); } }
        public bool EDS_VerifyOutgoing { get => _s.EDS_VerifyOutgoing; set { _s.EDS_VerifyOutgoing = value; OnPropertyChanged(); } }
        public bool EDS_SendOnlyExactEdsKind { get => _s.EDS_SendOnlyExactEdsKind; set { _s.EDS_SendOnlyExactEdsKind = value; OnPropertyChanged(); } }
        public int EDS_OutSignKindIsn { get => _s.EDS_OutSignKindIsn; set { _s.EDS_OutSignKindIsn = value; OnPropertyChanged(); } }
        public int EDS_SignKindToSedIsn { get => _s.EDS_SignKindToSedIsn; set { _s.EDS_SignKindToSedIsn = value; OnPropertyChanged(); } }

        /// <summary>Загрузка настроек из файла; вызывающий затем сбрасывает GotChanges</summary>
        public void OnShow()
        {
            _s = AppSettingsHelper.GetFromFile();
            _s.Blank();
            // Dropping the flag right after loading makes Connections.Changed reflect only edits
            // made on this page.
            _s.Connections.DropChanged();
            IpoPassword = DeloPassword = null;
            // правка полей подключений тоже считается изменением настроек
            _s.Connections.PropertyChanged += (o, e) => { if (Loaded && e.PropertyName != nameof(AppSettingsConnections.IsHaveValidationErrors)) GotChanges = true; };
            // An empty property name tells WPF that every property changed, so all bindings reread
            // the new copy.
            OnPropertyChanged(string.Empty);
        }

        protected override async Task SaveSettingsAsync()
        {
            try
            {
                // The API in use is read before saving so that a change of API can be detected
                // afterwards.
                var oldApi = AppSettingsHelper.Main.SedIsGrafApi;
                // Only passwords entered on the page, which are non-null, replace the stored ones.
                if (IpoPassword != null) _s.Connections.IpoPassword = IpoPassword;
                if (DeloPassword != null) _s.Connections.DeloPassword = DeloPassword;
                // Captured before the file is written and reloaded.
                var connChanged = _s.Connections.Changed;

                AppSettingsHelper.SaveToFile(_s);
                // Reloading makes AppSettingsHelper.Main hold the saved values, which the font
                // resources and the API comparison below read.
                AppSettingsHelper.ReadFromFile();
                // GotChanges is cleared only after the file is written, so a failure while saving
                // leaves it set.
                GotChanges = false;
                Trace__Logger.Instance.Write("Сохранение настроек пользователя", nameof(SaveSettingsAsync));

                Application.Current.Resources["MyFontSize"] = AppSettingsHelper.Main.AppFontSize;
                Application.Current.Resources["MyFontName"] = FontHelper.GetFontFamily(AppSettingsHelper.Main.AppFontName);
                Locals.RaiseOnSystemSettingsChanged();
                Notificator.ShowNotify(NotificationType.Success, "Настройки успешно сохранены");

                // способ подключения к СЭД выбирается при запуске (Hatiko.Init)
                if (oldApi != AppSettingsHelper.Main.SedIsGrafApi)
                    EdMessa.ShowInfo("Способ подключения к СЭД будет применён после перезапуска ИПО_СО.", "Информация");
                // новые подключения проверяются сразу, как при запуске
                else if (connChanged)
                    await MyMainWindow.Instance._vm.RecheckSettingsAsync();
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(SaveSettingsAsync));
                EdMessa.ShowError("Не удалось сохранить настройки: " + ex.GetRootMessage(), "Ошибка");
            }
        }

        protected override Task UndoSettingsAsync()
        {
            // Firing the rollback first lets the view clear its password boxes. OnShow then
            // overwrites the passwords those clearing events set, putting both back to null.
            Fire_OnSettingsRolledBack();
            OnShow();
            GotChanges = false;
            return Task.FromResult(0);
        }
    }
}
