using System;
using System.Runtime.CompilerServices;

namespace EdExtensions {
  /// <summary>
  /// Журнал, в который пишут библиотеки (клиент СО, провайдер СЭД) и логгеры приложения.
  /// </summary>
  public interface IEdLogger {
    void Write(string message, [CallerMemberName] string callerMemberName = "");
    void Write(Exception exception, [CallerMemberName] string callerMemberName = "");
  }
}
