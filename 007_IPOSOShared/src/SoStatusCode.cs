using EdExtensions;
using IPO_SO_Loggers;
using System;
using System.Collections.Generic;

namespace IPO_SO_Shared {

  /// <summary>
  /// Возможный результат операции отправки запроса в портал ИПО
  /// Collapsed – неожиданная ошибка, App возвращается к меню выбора операции без модификации нашей БД ИПО
  /// OK – ответ получен без ошибок, операция успешно проведена.
  /// External – внешняя ошибка на Портале ИПО, – операция не возможна для данной редакции БД ИПО (например редакция продублирована).
  /// Internal – отрицательный результат внутри нашего портала
  /// </summary>
  public enum SoStatusCode {

    [EdEnumDescription(Description = "Неожиданная ошибка")]
    Collapsed,

    [EdEnumDescription(Description = "Операция успешно проведена")]
    OK,

    [EdEnumDescription(Description = "Внешняя ошибка на Портале ИПО")]
    External,

    [EdEnumDescription(Description = "Внутренняя ошибка на нашем портале")]
    Internal
  }

  /// <summary>
  /// The map is built from Enum.GetValues and GetDescription; Parse compares whole captions against
  /// it.
  /// </summary>
  public static class SoStatusCodeExtensions {
    static readonly Dictionary<SoStatusCode, string> _cache;
     static SoStatusCodeExtensions() {
      _cache = new Dictionary<SoStatusCode, string>();
      Array items = Enum.GetValues(typeof(SoStatusCode));
      foreach (SoStatusCode item in items)
        _cache.Add(item, item.GetDescription());
    }
    /// <summary>
    /// Throws for an undeclared value.
    /// </summary>
    public static string GetСaption(this SoStatusCode source) {
      return _cache[source];
    }

    //2022-11-21 нужно для переключения миниформ в BaseDetailsFooter.xaml
    public static SoStatusCode? Parse(string source) {
      LoggerBase<Trace__Logger>.Instance.Write($"Попытка преобразования к типу:'{source}'", nameof(Parse));
      SoStatusCode? result = null;
      var str = source?.Trim();
      if (string.IsNullOrEmpty(str)) {
        result = null;
      }
      else {
        foreach (var item in _cache) {
          // Matches the full caption ignoring case. The untrimmed source is compared here, so text
          // with surrounding spaces does not match even though the emptiness check used the
          // trimmed text.
          if (item.Value.EqualsIgnoreCase(source)) {
            result = item.Key;
            break;
          }
        }

      }

      // Both the attempt and the result are logged on every call, including successful ones.
      LoggerBase<Trace__Logger>.Instance.Write($"Результат: '{result}'", nameof(Parse));

      return result;
    }
  }

}
