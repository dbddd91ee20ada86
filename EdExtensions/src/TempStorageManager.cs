using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace EdExtensions {
  /// <summary>
  /// Папка временных файлов приложения.
  /// </summary>
  public static class TempStorageManager {
    public static string TEMP_PATH { get; private set; } = Path.GetTempPath();

    public static void SetTempPath(string path) {
      Directory.CreateDirectory(path);
      TEMP_PATH = path;
    }

    /// <summary>
    /// Новое уникальное имя файла с расширением extension в папке TEMP_PATH (файл не создаётся).
    /// </summary>
    public static string GetTempFileName(string extension) {
      Directory.CreateDirectory(TEMP_PATH);
      var ext = string.IsNullOrEmpty(extension) ? string.Empty : "." + extension.TrimStart('.');
      return Path.Combine(TEMP_PATH, Guid.NewGuid().ToString("N") + ext);
    }
  }

  public static class Consts {
    /// <summary>
    /// Имя вызывающего метода.
    /// </summary>
    public static string MethodName([CallerMemberName] string callerMemberName = "") {
      return callerMemberName;
    }
  }
}
