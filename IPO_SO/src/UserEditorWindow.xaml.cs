/*
 * Edits or creates an application user together with the SQL Server login the user signs in with.
 * The constructor loads the user into a model bound to the form, and the password dialog only
 * stores a new password in that model. On OK the server login and database user are created or
 * updated first, through an admin connection. Only when that succeeds is the user row saved and a
 * log entry written.
 */
using System;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Persistent;

namespace IPO_SO
{
    /// <summary>
    /// Добавление и изменение пользователя ИПО_СО: учётная запись в БД и имя входа на SQL-сервере
    /// </summary>
    public partial class UserEditorWindow : Window
    {
        readonly IpoUserModel _mdl;
        readonly int _orgId;

        /// <summary>userId = null - новый пользователь организации orgId</summary>
        public UserEditorWindow(Window owner, int? userId, int orgId)
        {
            InitializeComponent();
            Owner = owner;
            _orgId = orgId;
            using (var db = DCC.Get())
                _mdl = new IpoUserModel(userId == null ? null : db.DB_IpoUsers.Include(nameof(DB_IpoUser.OwnerOrg)).First(x => x.Id == userId));
            // Имя входа существующего пользователя не меняется.
            serverLoginTextBox.IsReadOnly = userId != null;
            DataContext = _mdl;
        }

        private void passwordButton_Click(object sender, RoutedEventArgs e)
        {
            var cpw = new ChangePasswordWindow(string.IsNullOrEmpty(_mdl.ServerLogin) ? _mdl.Login : _mdl.ServerLogin) { Owner = this };
            // The new password is kept in the model only when the dialog returns true; it reaches
            // the server in SaveServerLogin.
            if (cpw.ShowDialog() == true)
                _mdl.Password = cpw.Password;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_mdl.Login) || string.IsNullOrWhiteSpace(_mdl.FIO))
            {
                EdMessa.ShowWarning("Необходимо заполнить логин и ФИО.", "Внимание");
                return;
            }
            // An empty server login defaults to the application login, so a new user signs in to
            // the server with the same name.
            if (string.IsNullOrWhiteSpace(_mdl.ServerLogin)) _mdl.ServerLogin = _mdl.Login;

            try
            {
                using (var db = DCC.Get())
                {
                    // A new user has Id 0, so every existing row counts as a clash. Returning here
                    // leaves the dialog open.
                    if (db.DB_IpoUsers.Any(x => x.Login == _mdl.Login && x.Id != _mdl.Id))
                    {
                        EdMessa.ShowWarning($"Пользователь с логином {_mdl.Login} уже существует.", "Внимание");
                        return;
                    }
                    SaveServerLogin();

                    var usr = _mdl.Id == 0 ? db.CreateInContext<DB_IpoUser>() : db.DB_IpoUsers.First(x => x.Id == _mdl.Id);
                    if (_mdl.Id == 0) usr.OwnerOrg = db.DB_Organizations.First(x => x.Id == _orgId);
                    usr.ServerLogin = _mdl.ServerLogin;
                    usr.Login = _mdl.Login;
                    usr.FIO = _mdl.FIO;
                    usr.R10_OutboxAccess = _mdl.R10_OutboxAccess;
                    usr.R20_OutboxAccessDocsByUser = _mdl.R20_OutboxAccessDocsByUser;
                    usr.R30_InboxAccess = _mdl.R30_InboxAccess;
                    usr.R40_InboxAccessDocsByUser = _mdl.R40_InboxAccessDocsByUser;
                    usr.R50_InboxAccessCanReceive = _mdl.R50_InboxAccessCanReceive;
                    usr.R60_IsTechnolog = _mdl.R60_IsTechnolog;
                    db.SaveChanges();

                    DB_UserLog_Repo_Wrapper.Add(db, (_mdl.Id == 0 ? "Добавлен пользователь " : "Изменён пользователь ") + usr.Login, UserLogKind.JustInformation);
                }
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // Every failure is logged and shown while the window stays open, including the
                // missing-password exception from SaveServerLogin.
                Trace__Logger.Instance.Write(ex, nameof(okButton_Click));
                EdMessa.ShowError(ex.GetRootMessage(), "Ошибка при сохранении пользователя");
            }
        }

        /// <summary>
        /// Имя входа на сервер: создаётся (с паролем) при отсутствии, иначе меняется пароль, если он задан;
        /// пользователь БД для него создаётся с правами чтения и записи
        /// </summary>
        void SaveServerLogin()
        {
            var login = _mdl.ServerLogin;
            bool exists = SqlUtils.IsServerLoginExists(login);
            // A new login cannot be created without a password. An existing login keeps its
            // password when none was entered.
            if (!exists && string.IsNullOrEmpty(_mdl.Password))
                throw new Exception($"Для нового имени входа {login} необходимо задать пароль.");

            using (var ctx = new DbContext(DatabaseLogic.GetCurrentConnectionAsAdmin()))
            {
                if (!exists)
                    Exec(ctx, "N'CREATE LOGIN ' + QUOTENAME(@l) + N' WITH PASSWORD = ' + QUOTENAME(@p, '''')"
                        + " + N', DEFAULT_DATABASE = ' + QUOTENAME(DB_NAME()) + N', CHECK_POLICY = OFF, CHECK_EXPIRATION = OFF'", login, _mdl.Password);
                else if (!string.IsNullOrEmpty(_mdl.Password))
                {
                    // The server, database, admin user and admin password are taken from the admin
                    // connection string and used to change the existing login's password.
                    var a = new SqlConnectionStringBuilder(DatabaseLogic.GetCurrentConnectionAsAdmin());
                    OleQueriesCustom.ChangeLoginPwd(a.DataSource, a.InitialCatalog, a.UserID, a.Password, _mdl.Password, login);
                }
                // The database user is checked separately from the login, so an existing login
                // with no user in this database still gets one, with read and write roles.
                if (!SqlUtils.IsDBUserExists(login))
                {
                    Exec(ctx, "N'CREATE USER ' + QUOTENAME(@l) + N' FOR LOGIN ' + QUOTENAME(@l)", login, string.Empty);
                    foreach (var role in new[] { "db_datareader", "db_datawriter" })
                        ctx.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, "exec sp_addrolemember @r, @l", new SqlParameter("@r", role), new SqlParameter("@l", login));
                }
            }
        }

        /// <summary>DDL собирается на сервере из параметров @l (имя) и @p (пароль)</summary>
        static void Exec(DbContext ctx, string sqlExpr, string login, string password)
        {
            // Names and passwords cannot be parameters of DDL, so the statement is built into @s
            // on the server from @l and @p and run with exec. DoNotEnsureTransaction stops Entity
            // Framework from wrapping it in a transaction.
            ctx.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction,
                "declare @s nvarchar(max) = " + sqlExpr + "; exec(@s)",
                new SqlParameter("@l", login), new SqlParameter("@p", password));
        }
    }
}
