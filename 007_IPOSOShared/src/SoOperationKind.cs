using EdExtensions;
using IPO_SO_Loggers;
using System;
using System.Collections.Generic;

namespace IPO_SO_Shared {

  /// <summary>
  /// Тип операции запроса к порталу ИПО
  /// </summary>
  public enum SoOperationKind {

    /// <summary>
    /// Обращения им.  
    /// </summary>
    [EdEnumDescription(Description = "К-во новых обращений")]
    operation_kod_example,

    /// <summary>
    /// Список ключей документов, соответствующих запросу  
    /// </summary>
    [EdEnumDescription(Description = "К-во новых обращений от ЮЛ")]
    operation_kod2_example,

    /// <summary>
    /// Регистрация документов.  
    /// </summary>
    [EdEnumDescription(Description = "Регистрация")]
    operation_register,

    /// <summary>
    /// Отправка файлов.  
    /// </summary>
    [EdEnumDescription(Description = "Отправка файла")]
    operation_file_request,

    /// <summary>
    /// Отправка файлов по списку.  
    /// </summary>
    [EdEnumDescription(Description = "Выгрузка...")]
    operation_upload_files,

    /// <summary>
    /// Получение файлов.  
    /// </summary>
    [EdEnumDescription(Description = "Получение файла")]
    operation_download_file,

    /// <summary>
    /// Пусто.  
    /// </summary>
    [EdEnumDescription(Description = "-?-")]
    none
  }

  /// <summary>
  /// Captions come from the description attributes; Parse below depends on the caption text, not on
  /// member names.
  /// </summary>
  public static class SoOperationKindExtensions {
    static readonly Dictionary<SoOperationKind, string> _descriptions;
    static SoOperationKindExtensions() {
      EdEnumExtensions.FillPairs<SoOperationKind>(ref _descriptions);
    }
    public static string GetСaption(this SoOperationKind source) {
      return _descriptions[source];
    }

    //2022-11-21 нужно для переключения миниформ в BaseDetailsFooter.xaml
    public static SoOperationKind? Parse(string source) {
      SoOperationKind? result = null;
      var str = source?.Trim();
      if (string.IsNullOrEmpty(str)) {
        result = null;
      }
      else if (str == _descriptions[SoOperationKind.none]) {
        result = SoOperationKind.none;
      }
      else {
        // Only the first four characters are compared, with spaces removed. For example, "Отправка
        // файла" gives "Отпр", which finds operation_file_request by prefix. The first caption in
        // dictionary order wins, so captions that share a prefix cannot be told apart.
        var alteredSource = str.Substring(0, Math.Min(4, str.Length))?.Replace(" ", string.Empty);
        foreach (var item in _descriptions) {
          if (item.Value.StartsWith(alteredSource)) {
            result = item.Key;
            break;
          }
        }
      }

      // Only failed conversions are logged, to keep the trace short.
      if (result == null) {
        LoggerBase<Trace__Logger>.Instance.Write($"Попытка преобразования к типу:'{source}'", nameof(Parse));
        LoggerBase<Trace__Logger>.Instance.Write($"Результат: '{result}'", nameof(Parse));
      }

      return result;
    }
  }

}
