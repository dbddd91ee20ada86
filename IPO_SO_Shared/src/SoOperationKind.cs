/*
 * Maps operation codes to their on-screen captions and back. Each member's number equals the code
 * in its caption's "(NNN)" prefix, and its value is what gets stored and compared. The static
 * constructor fills one shared caption map through EdEnumExtensions.FillPairs before either method
 * can run. GetCaption reads a caption from that map by value. Parse walks the same map to turn
 * caption text back into a value, trying the "-" caption, then a whole caption, then a
 * four-character prefix.
 */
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
    /// Numeric values are the operation codes shown in the captions, so the prefix "(007)" and the
    /// value 7 must stay in step.
    /// </summary>
    [System.ComponentModel.Description("-")]                                                    none = 0,
    /// <summary>
    /// Codes 107, 111 and 119 are 7, 11 and 19 plus 100; their captions describe creating the
    /// appeal with the result of the matching base operation already set.
    /// </summary>
    [System.ComponentModel.Description("(007) Зарегистрировать обращение")]                     _007_Зарегистрировать_обращение = 7,
    [System.ComponentModel.Description("(107) Создать обращение со статусом \"Зарегистрировано\"")]             _107_Создать_обращение_со_статусом_Зарегистрировано = 107,
    [System.ComponentModel.Description("(011) Оставить обращение без рассмотрения по существу")]               _011_Оставить_обращение_без_рассмотрения_по_существу = 11,
    [System.ComponentModel.Description("(111) Создать обращение со статусом \"Оставлено без рассмотрения по существу\"")]  _111_Создать_обращение_со_статусом_Оставлено_без_рассмотрения_по_существу = 111,
    [System.ComponentModel.Description("(010) Отозвать обращение")]                             _010_Отозвать_обращение = 10,
    [System.ComponentModel.Description("(013) Завершить процесс рассмотрения обращения")]       _013_Завершить_процесс_рассмотрения_обращения = 13,
    [System.ComponentModel.Description("(016) Перенаправить обращение")]                        _016_Перенаправить_обращение = 16,
    [System.ComponentModel.Description("(017) Перенаправить часть вопросов по обращению")]      _017_Перенаправить_часть_вопросов_по_обращению = 17,
    [System.ComponentModel.Description("(019) Принять обращение к сведению")]                  _019_Принять_обращение_к_сведению = 19,
    [System.ComponentModel.Description("(119) Зарегистрировать обращение и принять его к сведению")]      _119_Зарегистрировать_обращение_и_принять_его_к_сведению = 119,
    /// <summary>
    /// Codes from 200 to 600 go up in hundreds, so each caption's first four characters, such as
    /// "(200", differ, and Parse's prefix match can tell them apart.
    /// </summary>
    [System.ComponentModel.Description("(200) Изменить срок исполнения обращения")]             _200_Изменить_срок_исполнения_обращения = 200,
    [System.ComponentModel.Description("(210) Создать резолюцию")]                              _210_Создать_резолюцию = 210,
    [System.ComponentModel.Description("(300) Редактировать обращение (ФП)")]                   _300_Редактировать_обращение_ФП = 300,
    [System.ComponentModel.Description("(310) Редактировать обращение (РКК)")]                  _310_Редактировать_обращение_РКК = 310,
    [System.ComponentModel.Description("(400) Отправить запрос по обращению")]                  _400_Отправить_запрос_по_обращению = 400,
    [System.ComponentModel.Description("(500) Отправить ответ на запрос")]                      _500_Отправить_ответ_на_запрос = 500,
    [System.ComponentModel.Description("(600) Загрузить архивное обращение")]                   _600_Загрузить_обращение = 600,
    /// <summary>
    /// Операции, которыми работают проверка и отправка РК: синонимы кодов выше берут их значение и
    /// подпись, остальные - свои коды от 700 (Parse узнаёт их по "(NNN").
    /// </summary>
    [System.ComponentModel.Description("(010) Отозвать обращение")]                             Отозвать_обращение = _010_Отозвать_обращение,
    /// <summary>
    /// Each synonym repeats its original's caption word for word, so the single map entry for value
    /// 11 gives the same caption whichever name the code uses.
    /// </summary>
    [System.ComponentModel.Description("(011) Оставить обращение без рассмотрения по существу")] Оставить_обращение_без_рассмотрения_по_существу = _011_Оставить_обращение_без_рассмотрения_по_существу,
    [System.ComponentModel.Description("(016) Перенаправить обращение")]                        Переадресовать_обращение_полностью = _016_Перенаправить_обращение,
    [System.ComponentModel.Description("(017) Перенаправить часть вопросов по обращению")]      Переадресовать_часть_вопросов_по_обращению = _017_Перенаправить_часть_вопросов_по_обращению,
    /// <summary>
    /// The first four characters "(700" of this caption are unique, so Parse can find it from a
    /// short caption prefix. The codes after it, 710 to 900, follow the same pattern.
    /// </summary>
    [System.ComponentModel.Description("(700) Раскладка")]                                      Раскладка = 700,
    [System.ComponentModel.Description("(710) Пересчёт автоматически")]                         RecountAutomatic = 710,
    [System.ComponentModel.Description("(750) Отказать")]                                       DENY = 750,
    [System.ComponentModel.Description("(760) Завершить с ответом")]                            CLOSE_WITH_RESPONSE = 760,
    [System.ComponentModel.Description("(770) Выгрузить")]                                      UNLOAD = 770,
    [System.ComponentModel.Description("(780) Признать утратившим и разъяснено")]               PriznatqUtrativIimRazyasneno = 780,
    [System.ComponentModel.Description("(790) Записать об отзыве обращения заявителем")]        ZapisatqOOtzyveObrashheniya_Zayaviteley = 790,
    [System.ComponentModel.Description("(800) Запрос дополнительных сведений у заявителя и продление срока рассмотрения")] Запрос_дополнительных_сведений_у_заявителя_и_продление_срока_рассмотрения_обращения = 800,
    [System.ComponentModel.Description("(810) Контроль исполнения обращения (ввод контрольной даты)")] Контроль_исполнения_обращения_ввод_контрольной_даты = 810,
    [System.ComponentModel.Description("(820) Обращение организации для разъяснения гражданином")] Обращение_организации_для_разъяснения_гражданином = 820,
    [System.ComponentModel.Description("(830) Обращение от выраженных чувств или некорректное")] Обращение_от_выраженных_чувств_или_некорректное = 830,
    [System.ComponentModel.Description("(840) Отзыв обращения, зарегистрированного в СО (инициатива ИПО)")] Отзыв_обращения_зарегистрированного_в_СО_Инициатива_ИПО = 840,
    [System.ComponentModel.Description("(850) Отчёт об исполнении поручения по обращению")]     Отчет_об_исполнении_поручения_по_обращению = 850,
    [System.ComponentModel.Description("(860) Перенаправить повторное обращение")]              Перенаправить_повторное_обращение = 860,
    [System.ComponentModel.Description("(870) Повторное обращение без рассмотрения")]           Повторное_обращение_без_рассмотрения = 870,
    [System.ComponentModel.Description("(880) Предоставить ответ по существу")]                 Предоставить_Ответ_по_существу_Статус_IV = 880,
    [System.ComponentModel.Description("(890) Разъяснение заявителю по обращению, ранее оставленному без рассмотрения по существу")] Предоставить_Разъяснение_Заявителю_по_обращению_ранее_оставленному_без_рассмотрения_по_существу = 890,
    /// <summary>
    /// Members after this one have no explicit values, so they continue from 900 by position:
    /// operation_kod_example is 901 and operation_download_file is 906. Their captions have no
    /// "(NNN" prefix, so Parse finds them by the whole caption or by its first four characters.
    /// </summary>
    [System.ComponentModel.Description("(900) Промежуточный ответ по обращению без продления")] Промежуточный_ответ_по_обращению_без_продления = 900,

    // прежние операции (номера после 900)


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
    operation_download_file
  }

  /// <summary>
  /// Captions come from the description attributes; Parse below depends on the caption text, not on
  /// member names.
  /// </summary>
  public static class SoOperationKindExtensions {
    /// <summary>
    /// Holds the captions GetCaption and Parse read; it is assigned only inside the static
    /// constructor, through the ref argument.
    /// </summary>
    static readonly Dictionary<SoOperationKind, string> _descriptions;
    static SoOperationKindExtensions() {
      EdEnumExtensions.FillPairs<SoOperationKind>(ref _descriptions);
    }
    public static string GetCaption(this SoOperationKind source) {
      // The dictionary indexer throws KeyNotFoundException for a value missing from the map, for
      // example an integer cast to this enum that matches no member.
      return _descriptions[source];
    }

    //2022-11-21 нужно для переключения миниформ в BaseDetailsFooter.xaml
    public static SoOperationKind? Parse(string source) {
      SoOperationKind? result = null;
      // A null source gives a null str, so it takes the first branch and returns null; the failure
      // is then logged.
      var str = source?.Trim();
      if (string.IsNullOrEmpty(str)) {
        result = null;
      }
      else if (str == _descriptions[SoOperationKind.none]) {
        result = SoOperationKind.none;
      }
      else {
        // An exact caption wins. Otherwise only the first four characters are compared, with
        // spaces removed. For example, "Отправка" gives "Отпр", which finds operation_file_request
        // by prefix; the first caption in dictionary order with that prefix is taken.
        var alteredSource = str.Substring(0, Math.Min(4, str.Length))?.Replace(" ", string.Empty);
        // The loop does not stop at a prefix hit, so a whole caption found later still replaces
        // it. A very short input such as "(" matches every caption that starts with "(", and the
        // first one in the map wins.
        foreach (var item in _descriptions) {
          if (item.Value == str) {
            result = item.Key;
            break;
          }
          // When the first four characters of the input contain a space, it is removed before the
          // comparison. For example, "(1 x" becomes "(1x", which can only match a caption that
          // starts with those three characters.
          if (result == null && item.Value.StartsWith(alteredSource))
            result = item.Key;
        }
      }

      // Only failed conversions are logged, to keep the trace short.
      if (result == null) {
        // Logs the untrimmed source as passed in, so leading and trailing spaces show in the
        // trace.
        LoggerBase<Trace__Logger>.Instance.Write($"Попытка преобразования к типу:'{source}'", nameof(Parse));
        LoggerBase<Trace__Logger>.Instance.Write($"Результат: '{result}'", nameof(Parse));
      }

      // Null here means no caption matched: the caller gets no operation rather than none.
      return result;
    }
  }

}
