/*
 * Defines the status codes exchanged with the portal and their captions. Codes -1 to 20 form the
 * base list, four named synonyms reuse some of them, 21 to 31 add further states, and the four
 * operation results follow by automatic numbering. SoStatusCodeExtensions builds one caption per
 * distinct value in its static constructor. GetCaption and Parse both read that cache, so Parse
 * turns a caption back into a code by matching text.
 */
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
    /// <summary>
    /// -1 means "not applicable" and is distinct from 0, "not assigned"; Null further down is the
    /// same value.
    /// </summary>
    [System.ComponentModel.Description("-")]                                                _не_применим = -1,
    [System.ComponentModel.Description("Не присвоен")]                                      _00_не_присвоен = 00,
    [System.ComponentModel.Description("Удовлетворено")]                                    _01_Удовлетворено = 01,
    [System.ComponentModel.Description("Разъяснено")]                                       _02_Разъяснено = 02,
    [System.ComponentModel.Description("Отказано в удовлетворении")]                        _03_Отказано_в_удовлетворении = 03,
    [System.ComponentModel.Description("Оставлено без рассмотрения")]                       _04_Оставлено_без_рассмотрения = 04,
    [System.ComponentModel.Description("Перенаправлено")]                                   _05_Перенаправлено = 05,
    [System.ComponentModel.Description("Находятся на рассмотрении")]                        _06_Находятся_на_рассмотрении = 06,
    [System.ComponentModel.Description("Зарегистрировано")]                                 _07_Зарегистрировано = 07,
    [System.ComponentModel.Description("Зарегистрировано (с нарушением сроков)")]           _08_Зарегистрировано_с_нарушением_сроков = 08,
    [System.ComponentModel.Description("Подано")]                                           _09_Подано = 09,
    [System.ComponentModel.Description("Отозвано заявителем")]                              _10_Отозвано_заявителем = 10,
    [System.ComponentModel.Description("Оставлено без рассмотрения по существу")]           _11_Оставлено_без_рассмотрения_по_существу = 11,
    [System.ComponentModel.Description("На исполнении")]                                    _12_На_исполнении = 12,
    [System.ComponentModel.Description("Исполнено")]                                        _13_Исполнено = 13,
    [System.ComponentModel.Description("Исполнено с нарушением срока")]                     _14_Исполнено_с_нарушением_срока = 14,
    [System.ComponentModel.Description("Просрочено")]                                       _15_Просрочено = 15,
    [System.ComponentModel.Description("Перенаправлено в другую организацию")]              _16_Перенаправлено_в_другую_организацию = 16,
    [System.ComponentModel.Description("Перенаправлено в другую организацию частично")]     _17_Перенаправлено_в_другую_организацию_частично = 17,
    [System.ComponentModel.Description("Перенаправлено в нижестоящую организацию")]         _18_Перенаправлено_в_нижестоящую_организацию = 18,
    [System.ComponentModel.Description("Принято к сведению")]                               _19_Принято_к_сведению = 19,
    [System.ComponentModel.Description("На контроле")]                                      _20_На_контроле = 20,
    /// <summary>
    /// Имена, которыми статус СО читают отправка и регистрация: синонимы кодов выше берут их значение
    /// и подпись, остальные - свои коды от 21.
    /// </summary>
    [System.ComponentModel.Description("-")]                                                Null = _не_применим,
    /// <summary>
    /// Each synonym is the same integer as the code it names, so casts, comparisons and the caption
    /// cache treat Denied and _03_Отказано_в_удовлетворении as one code; its Description text
    /// matches the original's.
    /// </summary>
    [System.ComponentModel.Description("Не присвоен")]                                      _0_УСЛУГА_НЕ_ВЫПОЛНЯЛАСЬ = _00_не_присвоен,
    [System.ComponentModel.Description("Отказано в удовлетворении")]                        Denied = _03_Отказано_в_удовлетворении,
    [System.ComponentModel.Description("Отозвано заявителем")]                              Withdrawn = _10_Отозвано_заявителем,
    /// <summary>
    /// These states continue from 21 to 31 without gaps; an explicit 32 here would share its value
    /// with Collapsed, which is numbered automatically after 31.
    /// </summary>
    [System.ComponentModel.Description("Создано")]                                          Created = 21,
    [System.ComponentModel.Description("Отправлено")]                                       Sent = 22,
    [System.ComponentModel.Description("Возвращено")]                                       Returned = 23,
    [System.ComponentModel.Description("Принято")]                                          Accepted = 24,
    [System.ComponentModel.Description("Аннулировано")]                                     Abolished = 25,
    [System.ComponentModel.Description("Актуализируется")]                                  Actualizing = 26,
    [System.ComponentModel.Description("Обращение обновлено")]                              AppealUpdate = 27,
    [System.ComponentModel.Description("Отправляется на проверку")]                         SendingToVerify = 28,
    [System.ComponentModel.Description("Ошибка отправки на проверку")]                      SendingToVerifyError = 29,
    [System.ComponentModel.Description("Направлено на рассмотрение")]                       AppealIsSentForReview = 30,
    [System.ComponentModel.Description("Возвращено на доработку")]                          ReturnedForRevision = 31,

    // результаты операции (номера после 31)

    [EdEnumDescription(Description = "Неожиданная ошибка")]
    Collapsed,

    /// <summary>
    /// Collapsed, OK, External and Internal have no explicit value, so they take 32, 33, 34 and 35
    /// from ReturnedForRevision = 31; inserting a member above them shifts all four numbers.
    /// </summary>
    [EdEnumDescription(Description = "Операция успешно проведена")]
    OK,

    [EdEnumDescription(Description = "Внешняя ошибка на Портале ИПО")]
    External,

    [EdEnumDescription(Description = "Внутренняя ошибка на нашем портале")]
    Internal
  }

  public static class SoStatusCodeExtensions {
    static readonly Dictionary<SoStatusCode, string> _cache;
     /// <summary>
     /// Enum.GetValues lists one entry per name, so each synonym's value appears twice. The indexer
     /// assignment overwrites where Add would throw on the repeated key, which leaves one entry per
     /// distinct value.
     /// </summary>
     static SoStatusCodeExtensions() {
      _cache = new Dictionary<SoStatusCode, string>();
      Array items = Enum.GetValues(typeof(SoStatusCode));
      foreach (SoStatusCode item in items)
        _cache[item] = item.GetDescription(); // у синонимов то же значение
    }
    /// <summary>
    /// A plain dictionary lookup: an integer cast to SoStatusCode that has no cached entry raises
    /// KeyNotFoundException instead of returning a fallback.
    /// </summary>
    public static string GetCaption(this SoStatusCode source) {
      return _cache[source];
    }

    //2022-11-21 нужно для переключения миниформ в BaseDetailsFooter.xaml
    public static SoStatusCode? Parse(this string source) {
      // Both the input and the result go to the trace log, so each call writes two lines.
      LoggerBase<Trace__Logger>.Instance.Write($"Попытка преобразования к типу:'{source}'", nameof(Parse));
      SoStatusCode? result = null;
      // The null-conditional stops a null source from throwing; null, empty and whitespace-only
      // input all end here as empty and give null.
      var str = source?.Trim();
      if (string.IsNullOrEmpty(str)) {
        result = null;
      }
      else {
        // A linear scan over the cached captions, in which the first matching entry wins.
        foreach (var item in _cache) {
          // Matches the full caption ignoring case; the trimmed text is compared, so surrounding
          // spaces do not matter.
          if (item.Value.EqualsIgnoreCase(str)) {
            // For example, " подано " is trimmed to "подано" and matches the caption cached for
            // _09_Подано whatever its case, which gives 9.
            result = item.Key;
            break;
          }
        }

      }

      LoggerBase<Trace__Logger>.Instance.Write($"Результат: '{result}'", nameof(Parse));

      // Null means either empty input or no matching caption, and the return value does not tell
      // the two apart.
      return result;
    }
  }

}
