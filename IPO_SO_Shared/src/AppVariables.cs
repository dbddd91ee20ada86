using System;
using System.Text;

namespace IPO_SO_Shared {
  /// <summary>
  /// Переменные времени выполнения: их задают App.ProcessArgs, SettingsChecker и репозитории.
  /// </summary>
  public static class AppVariables {
    /// <summary>
    /// Кодировка тел запросов к СО
    /// </summary>
    public static Encoding DefaultEncoding { get; } = Encoding.UTF8;

    public static bool DevMode { get; set; }
    public static bool Offline { get; set; }
    public static bool ForceUpdate { get; set; }
    public static bool ShutingDown { get; set; }
    public static bool ConnectedToSo { get; set; }
    public static bool IsInDbMasterMode { get; set; }
    public static bool DenyShowRc { get; set; }
    public static bool KeepUnRegistered { get; set; }
    public static bool LogSqlEnabled { get; set; }
    public static bool ShowAllDocs { get; set; }

    /// <summary>
    /// версия клиента (major.minor) и версия базы данных ИПО
    /// </summary>
    public static string SysVersion { get; set; }
    public static string DatVersion { get; set; }

    public static int CurrentUserId { get; set; }
    public static int CurrentUserOrgId { get; set; } = -1;
    public static Guid? CurrentUserOrgClientId { get; set; }
    public static string CurrentUserOrgName { get; set; } = string.Empty;

    static string _ActiveIpoConnectionString;
    /// <summary>
    /// Строка подключения к БД ИПО; при каждой смене вызывается OnActiveIpoConnectionStringChanged
    /// </summary>
    public static string ActiveIpoConnectionString {
      get { return _ActiveIpoConnectionString; }
      set {
        _ActiveIpoConnectionString = value;
        OnActiveIpoConnectionStringChanged?.Invoke(null, EventArgs.Empty);
      }
    }
    public static event EventHandler OnActiveIpoConnectionStringChanged;

    /// <summary>
    /// Кто получает обращения (ФИО, машина, организация); пустая строка - никто
    /// </summary>
    public static event EventHandler<string> StreamOwnerChanged;
    public static void UpdateStreamOwnerChanged(string fio, string host, string orgName) {
      var owner = string.IsNullOrEmpty(fio) ? string.Empty : $"{fio} ({host}, {orgName})";
      StreamOwnerChanged?.Invoke(null, owner);
    }
  }
}
