/*
 * A dialog that creates an application database on SQL Server using administrator credentials. The
 * window copies password-box text into the view model, which tests the administrator connection on
 * request. On Create, the view model runs CreateDatabaseInternal on a worker thread. That routine
 * checks the connection, the database name and both login names in turn. It then creates the
 * database, an owner login and a _user login, seeds a version row, and saves the owner credentials
 * to the settings file. The outcome comes back through IsDBCreated and lastMessage, which
 * CreateDatabaseAsync shows once the worker finishes.
 */
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using System;
using System.Windows;
using System.Windows.Controls;

namespace IPO_SO
{
    /// <summary>
    /// Логика взаимодействия для DatabaseCreationWindow.xaml
    /// </summary>
    public partial class DatabaseCreationWindow : Window
    {
        readonly DatabaseCreationWindow_ViewModel _instance;

        public DatabaseCreationWindow()
        {
            InitializeComponent();

            // The view model is wired up only when Statiko.IsRunning is true; otherwise _instance
            // stays null.
            if (!Statiko.IsRunning) return;

            // A direct cast, so a DataContext of any other type throws InvalidCastException here.
            _instance = (DatabaseCreationWindow_ViewModel)DataContext;
            // IsIdle stays false until InitVM sets it.
            _instance.InitVM();

            // In development mode the server field is prefilled with the loopback address.
            if (AppVariables.DevMode)
            {
                _instance.ServerName = "127.0.0.1";
                _instance.SystemLogin = "";
                edSystemPassword.Password = "";
            }
        }
        private void edSystemPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _instance.SystemPassword = edSystemPassword.Password;
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property and cannot be bound, so these handlers
        /// copy it by hand; the owner-password setter also re-raises CanCreateDatabase.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _instance.DBOwnerPassword = edDBOwnerPassword.Password;
        }

        internal DatabaseCreationWindow_ViewModel ViewModel => _instance;

        /// <summary>
        /// The dialog closes with a true result only when the worker reported success; otherwise it
        /// stays open so the fields can be corrected.
        /// </summary>
        private async void createDbButton_Click(object sender, RoutedEventArgs e)
        {
            await _instance.CreateDatabaseAsync();
            if (_instance.IsDBCreated)
                DialogResult = true;
        }
    }

    internal sealed class DatabaseCreationWindow_ViewModel : BaseSoViewModel
    {
        private string _ServerName;
        public string ServerName { get => _ServerName; set => SetPropertyCustom(ref _ServerName, value); }

        private string _SystemLogin;
        public string SystemLogin { get => _SystemLogin; set => SetPropertyCustom(ref _SystemLogin, value); }

        public string SystemPassword { get; set; }

        private bool _checkSuccess;
        public bool CheckSuccess { get => _checkSuccess; set => SetPropertyCustom(ref _checkSuccess, value); }

        private bool _InProgress;
        public bool InProgress { get => _InProgress; set => SetPropertyCustom(ref _InProgress, value); }


        private string _DBName;

        public string DBName
        {
            get => _DBName;
            set
            {
                // The owner login always equals the database name, and the second login is derived
                // from it too. For example, DBName "Ipo" gives owner login "Ipo" and a second
                // login "Ipo_user".
                _DBName = value;
                DBOwnerLogin = value;
                OnPropertyChanged(nameof(DBOwnerLogin));
                OnPropertyChanged(nameof(DBName));
                OnPropertyChanged(nameof(CanCreateDatabase));
            }
        }

        public string DBOwnerLogin { get; set; }

        private string _dbOwnerPassword;

        public string DBOwnerPassword
        {
            get => _dbOwnerPassword;
            set
            {
                SetPropertyCustom(ref _dbOwnerPassword, value);
                OnPropertyChanged(nameof(CanCreateDatabase));
            }
        }

        public System.Windows.Input.ICommand CheckConnectionCommand { get; }

        public DatabaseCreationWindow_ViewModel()
        {
            // Can-execute requires the server, the administrator login and the administrator
            // password to be non-empty.
            CheckConnectionCommand = new EdWpfPack.EdRelayCommand(async x => await CheckConnectionAsync(), x => CanCheckConnect());
        }

        public bool CanCreateDatabase
        {
            get
            {
                // A successful CheckConnectionAsync is not required; only non-empty fields are
                // checked.
                return !string.IsNullOrEmpty(ServerName) && !string.IsNullOrEmpty(SystemLogin) && !string.IsNullOrEmpty(SystemPassword)
                       && !string.IsNullOrEmpty(DBName) && !string.IsNullOrEmpty(DBOwnerPassword);
            }
        }

        private bool _isIdle;
        public bool IsIdle { get => _isIdle; set => SetPropertyCustom(ref _isIdle, value); }

        public void InitVM()
        {
            IsIdle = true;
        }

        private async System.Threading.Tasks.Task CheckConnectionAsync()
        {
            var connStr = $"data source={ServerName};User id={SystemLogin};Password={SystemPassword}";
            using (var ddb = new IpoContext(connStr))
            {
                bool isCorrect = false;
                var errorMessage = "";

                InProgress = true;
                isCorrect = false;
                try
                {
                    // The blocking connection test runs on the thread pool so the UI stays
                    // responsive.
                    await System.Threading.Tasks.Task.Run(() => isCorrect = DatabaseLogic.IsCorrectConnection(connStr, out errorMessage));
                    InProgress = false;

                    if (isCorrect)
                    {
                        EdMessa.ShowInfo("Соединение успешно установлено.", "Информация");
                    }

                    CheckSuccess = isCorrect;
                }
                finally
                {
                    // InProgress is cleared here even when the check throws.
                    InProgress = false;
                }
            }
            // SystemPassword raises no change notification, so CanCreateDatabase is refreshed
            // explicitly after a check.
            OnPropertyChanged(nameof(CanCreateDatabase));
        }

        private bool CanCheckConnect()
        {
            return !string.IsNullOrEmpty(ServerName) && !string.IsNullOrEmpty(SystemLogin) && !string.IsNullOrEmpty(SystemPassword);
        }

        /// <summary>
        /// Written by the worker thread, then read by CreateDatabaseAsync and the window after the
        /// await completes.
        /// </summary>
        public bool IsDBCreated = false;

        /// <summary>
        /// Outcome text written by CreateDatabaseInternal; CreateDatabaseAsync shows it as
        /// information or as an error depending on IsDBCreated.
        /// </summary>
        string lastMessage = null;

        public async System.Threading.Tasks.Task CreateDatabaseAsync()
        {
            IsIdle = false;

            var emptyFieldList = string.Empty;

            // Checks the five required values against their captions and fills emptyFieldList with
            // the text of the unfilled ones for the warning. DBOwnerLogin is not listed because it
            // mirrors DBName.
            if (new[] { ServerName, SystemLogin, SystemPassword, DBName, DBOwnerPassword }.IsNotFilled(new[] { "Сервер", "Логин администратора", "Пароль администратора", "Имя БД", "Пароль владельца" }, out emptyFieldList))
            {
                EdMessa.ShowWarning($"Не заполнены следующие обязательные поля: { emptyFieldList }. База данных не может быть создана.", "Внимание");
                IsDBCreated = false;
                IsIdle = true;
                return;
            }

            InProgress = true;
            try
            {
                // CreateDatabaseInternal reports back only through IsDBCreated and lastMessage,
                // which the finally block reads after the await.
                await System.Threading.Tasks.Task.Run(() => CreateDatabaseInternal());
            }
            finally
            {
                InProgress = false;
                if (!string.IsNullOrEmpty(lastMessage))
                {
                    if (IsDBCreated)
                        EdMessa.ShowInfo(lastMessage, "Информация");
                    else
                        EdMessa.ShowError(lastMessage, "Ошибка");
                }
            }

            // This line is reached only when the worker returns without throwing; the finally
            // block above runs in both cases.
            IsIdle = true;

        }

        /// <summary>
        /// Escapes a name for a bracketed SQL Server identifier by doubling ']', so a]b written as
        /// [a]]b] stays one identifier. A null name returns null.
        /// </summary>
        static string Bracket(string name) => name?.Replace("]", "]]");

        /// <summary>
        /// Escapes a value for a single-quoted SQL literal by doubling quotes, so O'Neil becomes
        /// 'O''Neil'.
        /// </summary>
        static string Literal(string value) => value?.Replace("'", "''");

        void CreateDatabaseInternal()
        {
            // Reset at the start so this run cannot report the success of an earlier one.
            IsDBCreated = false;

            // The checks run in order and the chain stops at the first that fails, leaving its
            // message and IsDBCreated false.
            if (!DatabaseLogic.IsCorrectConnection($"data source={ServerName};User id={SystemLogin};Password={SystemPassword}", out var errorMessage))
            {
                lastMessage = $"{errorMessage}.";
            }
            else if (DatabaseLogic.IsDataBaseExists($"data source={ServerName};Initial Catalog={DBName};User id={SystemLogin};Password={SystemPassword}", false))
            {
                lastMessage = "База данных с таким именем уже существует.";
            }
            else if (SqlUtils.IsServerLoginExists(ServerName, DBOwnerLogin, SystemLogin, SystemPassword))
            {
                // Both the owner login and DBOwnerLogin_user must be absent, because the final
                // branch creates both.
                lastMessage = $"База данных не создана: Имя входа {DBOwnerLogin} уже существует.";
            }
            else if (SqlUtils.IsServerLoginExists(ServerName, DBOwnerLogin + "_user", SystemLogin, SystemPassword))
            {
                lastMessage = $"База данных не создана: Имя входа {DBOwnerLogin}_user уже существует.";
            }
            else // Если соединение успешно и БД с таким именем не существует. Также еще нет входа с именем входа, чтоб не ломать программу у других потребителей SQL-Сервера, когда у нас будет создан вход.
            {
                try
                {
                    // This connection string names the new database but still signs in with the
                    // administrator account, which then runs the CREATE LOGIN statements.
                    var newConnStr = $"data source={ServerName};Initial Catalog={DBName};User id={SystemLogin};Password={SystemPassword}";
                    using (var ddb = new IpoContext(newConnStr))
                    {
                        // Entity Framework creates the database and its schema from the IpoContext
                        // model when no database exists under that name.
                        ddb.Database.CreateIfNotExists();

                        while (!DatabaseLogic.IsCorrectConnection(newConnStr, out var errMsg)) ;

                        // Создаем сразу в мастере вход для БД -> владельца(доп пользователя) и пользователя для обычного доступа (т.е. без доп прав).
                        ddb.Database.Connection.Open();
                        // The owner login is created with password policy and expiry checks turned
                        // off, then sp_changedbowner makes it the owner. DoNotEnsureTransaction
                        // stops Entity Framework from wrapping that procedure call in a
                        // transaction.
                        ddb.Exec($"CREATE LOGIN [{ Bracket(DBOwnerLogin) }] WITH PASSWORD = '{Literal(DBOwnerPassword) }', DEFAULT_DATABASE = [{Bracket(DBName)}], CHECK_POLICY = OFF, CHECK_EXPIRATION = OFF");
                        ddb.Exec($"Exec sp_changedbowner N'{Literal(DBOwnerLogin)}'", System.Data.Entity.TransactionalBehavior.DoNotEnsureTransaction);
                        // Создаем бд-пользователя (без доп прав, но с правом securityadmin)
                        ddb.Exec($"CREATE LOGIN [{Bracket(DBName)}_user] WITH PASSWORD = '<USER_LOGIN_PASSWORD>', DEFAULT_DATABASE = [{Bracket(DBName)}], CHECK_POLICY = OFF, CHECK_EXPIRATION = OFF");
                        // The login name goes into an N'...' literal here, so it is escaped with
                        // Literal rather than Bracket.
                        ddb.Exec($"EXEC sys.sp_addsrvrolemember @loginame = N'{Literal(DBName)}_user', @rolename = N'securityadmin'", System.Data.Entity.TransactionalBehavior.DoNotEnsureTransaction);

                        // Maps the _user login to a database user, then grants that user CONTROL
                        // over the whole new database.
                        ddb.Exec($"CREATE USER [{Bracket(DBName)}_user] FOR LOGIN [{Bracket(DBName)}_user]");
                        ddb.Exec($"GRANT CONTROL on DATABASE::[{Bracket(DBName)}] to [{Bracket(DBName)}_user]");

                        lastMessage = $"База данных {DBName} успешно создана.";
                        // Success is recorded before the seed row and the settings write; if
                        // either of those throws, the catch resets IsDBCreated and replaces the
                        // message.
                        IsDBCreated = true;
                    }

                    // A second context writes one AppSystemItem row holding the major and minor
                    // parts of AppVariables.SysVersion.
                    using (var ddb = new IpoContext(newConnStr))
                    {
                        var item = new DB_AppSystemItem() { };
                        var version = new EdModels.AppVersionInfo(AppVariables.SysVersion);
                        item.MajorVer = version.Major;
                        item.MinorVer = version.Minor;
                        ddb.Table_AppSystemItems.Add(item);
                        ddb.SaveChanges();
                    }

                    // Записать последнее в настройки
                    var settings = AppSettingsHelper.GetFromFile();
                    // The settings now store the new server and database with the owner login and
                    // password, not the administrator account.
                    settings.Connections.IpoServer = ServerName;
                    settings.Connections.IpoDatabase = DBName;
                    settings.Connections.IpoUsername = DBOwnerLogin;
                    settings.Connections.IpoPassword = DBOwnerPassword;
                    AppSettingsHelper.SaveToFile(settings);
                }
                catch (Exception x2)
                {
                    // The error is shown here and, through lastMessage, shown again as an error by
                    // CreateDatabaseAsync.
                    Trace__Logger.Instance.Write(x2, nameof(CreateDatabaseInternal));
                    EdMessa.ShowError(x2, "При создании базы данных произошла ошибка");
                    lastMessage = x2.GetRootMessage();
                    IsDBCreated = false;
                }
            }
        }
    }
}
