/*
 * Two wrappers turn a database user record into objects the UI can use. BaseUserModel is a
 * read-only id-and-name pair whose constructors differ in how they represent a missing record, and
 * its ToString yields the name. IpoUserModel copies a record's login, name, deleted flag and
 * R-prefixed access flags into settable properties through FillBy. The constructor calls FillBy,
 * and it can be called again to refresh the same object in place.
 */
using IPO_SO_Persistent;
using IPO_SO_Shared;

namespace IPO_SO
{
    internal sealed class BaseUserModel
    {
        internal BaseUserModel(int id, string fullName)
        {
            Id = id;
            FullName = fullName;
        }

        /// <summary>
        /// Сработает, если удалили чел, с которым был связан док и другой позже стал админом и просматривает док c connectorUserId = null
        /// или другой кто-то не админ и просматривает док имения он
        /// </summary>
        internal BaseUserModel(int sourceId, DB_IpoUser ipoUser)
        {
            // A missing record still keeps the caller's sourceId, so the id is not lost, and the
            // name becomes the fixed marker "Удалён".
            if (ipoUser != null)
            {
                Id = ipoUser.Id;
                FullName = ipoUser.FIO;
            }
            else
            {
                Id = sourceId;
                FullName = "Удалён";
            }
        }

        internal BaseUserModel(DB_IpoUser ipoUser)
        {
            // Here a missing record gives the sentinel Id -1 with an empty name instead, unlike
            // the sourceId overload above.
            if (ipoUser == null)
            {
                Id = -1;
                FullName = string.Empty;
            }
            else
            {
                Id = ipoUser.Id;
                FullName = ipoUser.FIO;
            }
        }

        public int Id { get; }
        public string FullName { get; }

        /// <summary>
        /// Returning the name lets any control that displays objects through ToString show the
        /// person's full name.
        /// </summary>
        public override string ToString()
        {
            return FullName;
        }
    }

    /// <summary>
    /// Обертка над чел для ListBox файла XAML FormOrgInfo
    /// </summary>
    internal sealed class IpoUserModel : BaseSoViewModel
    {
        /// <summary>
        /// Stays -1 until FillBy copies the owner organisation id, which also covers a constructor
        /// call with null.
        /// </summary>
        public int OrgId { get; set; } = -1;

        public IpoUserModel(DB_IpoUser ipoUser)
        {
            FillBy(ipoUser);
        }

        /// <summary>
        /// Plain auto-property, unlike the properties below, which set their values through
        /// SetPropertyCustom.
        /// </summary>
        public int Id { get; set; }

        

        private string _login;
        public string Login
        {
            get => _login;
            set => this.SetPropertyCustom(ref _login, value);
        }

        private string _oldlogin;
        public string Oldlogin
        {
            get => _oldlogin;
            set => this.SetPropertyCustom(ref _oldlogin, value);
        }

        private string _serverlogin;
        public string ServerLogin
        {
            get => _serverlogin;
            set => this.SetPropertyCustom(ref _serverlogin, value);
        }

        private string _fio;
        public string FIO
        {
            get => _fio;
            set => this.SetPropertyCustom(ref _fio, value);
        }

        private string _password;
        public string Password
        {
            get => _password;
            set => this.SetPropertyCustom(ref _password, value);
        }

        private bool _isOnline;
        public bool IsOnline
        {
            get => _isOnline;
            set => this.SetPropertyCustom(ref _isOnline, value);
        }

        private bool _R10_OutboxAccess;
        public bool R10_OutboxAccess
        {
            get => _R10_OutboxAccess;
            set => this.SetPropertyCustom(ref _R10_OutboxAccess, value);
        }

        private bool _R20_OutboxAccessDocsByUser;
        public bool R20_OutboxAccessDocsByUser
        {
            get => _R20_OutboxAccessDocsByUser;
            set => this.SetPropertyCustom(ref _R20_OutboxAccessDocsByUser, value);
        }

        private bool _R30_InboxAccess;
        public bool R30_InboxAccess
        {
            get => _R30_InboxAccess;
            set => this.SetPropertyCustom(ref _R30_InboxAccess, value);
        }

        private bool _R40_InboxAccessDocsByUser;
        public bool R40_InboxAccessDocsByUser
        {
            get => _R40_InboxAccessDocsByUser;
            set => this.SetPropertyCustom(ref _R40_InboxAccessDocsByUser, value);
        }

        private bool _R50_InboxAccessCanReceive;
        public bool R50_InboxAccessCanReceive
        {
            get => _R50_InboxAccessCanReceive;
            set => this.SetPropertyCustom(ref _R50_InboxAccessCanReceive, value);
        }

        private bool _R60_IsTechnolog;
        public bool R60_IsTechnolog
        {
            get => _R60_IsTechnolog;
            set => this.SetPropertyCustom(ref _R60_IsTechnolog, value);
        }

        private bool _isDeleted;
        public bool IsDeleted
        {
            get => _isDeleted;
            set => this.SetPropertyCustom(ref _isDeleted, value);
        }

        /// <summary>
        /// Overwrites the copied fields in place. Password, Oldlogin and IsOnline are not taken
        /// from the record and keep their current values.
        /// </summary>
        public void FillBy(DB_IpoUser ipoUser)
        {
            // A null record changes nothing, so a freshly built wrapper keeps Id 0, null strings,
            // false flags and OrgId -1.
            if (ipoUser == null) return;

            Id = ipoUser.Id;

            IsDeleted = ipoUser.IsDeleted;
            Login = ipoUser.Login;
            ServerLogin = ipoUser.ServerLogin;
            FIO = ipoUser.FIO;
            R10_OutboxAccess = ipoUser.R10_OutboxAccess;
            R20_OutboxAccessDocsByUser = ipoUser.R20_OutboxAccessDocsByUser;
            R30_InboxAccess = ipoUser.R30_InboxAccess;
            R40_InboxAccessDocsByUser = ipoUser.R40_InboxAccessDocsByUser;
            R50_InboxAccessCanReceive = ipoUser.R50_InboxAccessCanReceive;
            R60_IsTechnolog = ipoUser.R60_IsTechnolog;

            // OwnerOrg is dereferenced without a check, so the record must carry its owning
            // organisation.
            OrgId = ipoUser.OwnerOrg.Id;
        }
    }
}
