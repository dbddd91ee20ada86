using System.IO;

namespace IPO_SO_Shared {
  /// <summary>
  /// Для проверки/создания/очистки рабочих папок приложения
  /// </summary>
  public static class AppFolders {
    /// <summary>
    /// подпапка для словарей базы инки
    /// </summary>
    public static string PathToDictionaries { get; private set; }
    /// <summary>
    /// подпапка для экспорта документов
    /// </summary>
    public static string PathToExport { get; private set; }
    /// <summary>
    /// подпапка для временного использования
    /// </summary>
    public static string PathToTemp { get; private set; }
    /// <summary>
    /// подпапка для логирования приложения
    /// </summary>
    public static string PathToLogs { get; private set; }
    /// <summary>
    /// путь к папке с исполняемым файлом
    /// </summary>
    public static string ExecutableFolder { get; private set; }
    /// <summary>
    /// Sets the base folder and derives the four working subfolders from it, then creates any that
    /// are absent. Call this before any other member; until then every path is null.
    /// </summary>
    public static void SetExecutableFolder(string folder) {
      ExecutableFolder = folder;
      PathToDictionaries = Path.Combine(ExecutableFolder, "DICTIONARIES");
      PathToExport = Path.Combine(ExecutableFolder, "EXPORT");
      PathToTemp = Path.Combine(ExecutableFolder, "TEMP");
      PathToLogs = Path.Combine(ExecutableFolder, "LOGS");
      IPO_SO_Loggers.LogManager.SetLogsFolder(PathToLogs);
      RestoreFolders();
    }
    /// <summary>
    /// Creates only what is absent, so it is safe to call again at any time, for example after a
    /// folder was deleted while the app runs.
    /// </summary>
    public static void RestoreFolders() {
      if (!Directory.Exists(PathToDictionaries)) Directory.CreateDirectory(PathToDictionaries);
      if (!Directory.Exists(PathToExport)) Directory.CreateDirectory(PathToExport);
      if (!Directory.Exists(PathToTemp)) Directory.CreateDirectory(PathToTemp);
      if (!Directory.Exists(PathToLogs)) Directory.CreateDirectory(PathToLogs);
    }
    /// <summary>
    /// Очищаем папку от файлов и папок
    /// </summary>
    public static void ClearTemp() {
      // Returns quietly when the base folder was never set or the temp folder is absent, so
      // cleanup can run at shutdown without any checks.
      if (string.IsNullOrEmpty(AppFolders.PathToTemp)) return;
      if (!Directory.Exists(AppFolders.PathToTemp)) return;      // нечего чистить, нет подпапки...
      // Files are deleted one by one first, so that a locked file stays behind alone and does not
      // stop the rest from being removed.
      string[] files = Directory.GetFiles(AppFolders.PathToTemp, "*.*", SearchOption.AllDirectories);
      foreach (string file in files) {
        try {
          File.Delete(file);
        }
        catch { }
      }
      // Subfolders are removed recursively afterwards; a failure on one is ignored so that the
      // others are still attempted.
      string[] dirs = Directory.GetDirectories(AppFolders.PathToTemp);
      foreach (string dir in dirs) {
        try {
          Directory.Delete(dir, true);
        }
        catch { }
      }
    }
  }
}
