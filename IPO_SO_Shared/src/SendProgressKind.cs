using EdExtensions;
using System.Collections.Generic;
using System.ComponentModel;

namespace IPO_SO_Shared {

  /// <summary>
  /// Типы переключения единиц прогресс барра.
  /// Stored as byte, so every value has to stay within 0..255.
  /// </summary>
  public enum SendProgressKind : byte {
    [Description("Создаётся")]                      _0_Создаётся = 0,
    [Description("Ожидает отправки")]               _1_ОжидаетОтправки = 1,
    [Description("Отправляется...")]                _2_Отправляется = 2,
    [Description("Доставлен")]                      _3_Доставлен = 3,
    [Description("Не доставлен")]                   _4_НеДоставлен = 4,
    [Description("Заблокирован другим пользователем")]   _5_ЗаблокированДругимПользователем = 5,
    [Description("Неуспешно")]                      _6_НеУспешно = 6,

    /// <summary>
    /// Состояния отправки РК: синонимы значений выше берут их значение и подпись, остальные - свои от 7.
    /// </summary>
    [Description("Отправляется...")]                   ВПути = _2_Отправляется,
    [Description("Доставлен")]                         Доставлен = _3_Доставлен,
    [Description("Заблокирован другим пользователем")] blockedBySomeone = _5_ЗаблокированДругимПользователем,
    [Description("Подготовка к отправке")]             Подготовка_к_отправке = 7,
    [Description("Ожидание")]                          Ожидание = 8,
    [Description("Одобрен")]                           Одобрен = 9,
    [Description("Ожидаемый")]                         Ожидаемый = 10,
    [Description("Ожидаемый одобрен")]                 ОжидаемыйОдобрен = 11,
    [Description("Трактовка есть, ожидаемого ещё нет")] ТрактовкаЕстьОжидаемыйЕщеНет = 12,
    [Description("Принят")]                            Accepted = 13,
    [Description("Ошибка")]                            error = 14,
    [Description("Общая ошибка")]                      TOTAL_ERROR = 15,
    [Description("Только ошибки в подвале")]           ONLY_ERRORS_IN_FOOTER = 16,
    [Description("Успешно")]                           SUCCESS = 17,
    [Description("Отправлено в СО и принято локально")] appealSentSo_and_LocallyAccepted = 18,
    [Description("Отправлено в СО, но локальная ошибка")] appealSentSo_but_LocallyError = 19,


    // единицы прогресс-бара (номера после 19)

    /// <summary>
    /// обрабатывается список обращений по кол-ву обращений
    /// </summary>
    [EdEnumDescription(Description = "Кол-во обращений")]
    progress_in_appeal_counts,

    /// <summary>
    /// обрабатывается обращение по кол-ву ответов
    /// </summary>
    [EdEnumDescription(Description = "Кол-во документов в обращении")]
    progress_in_file_upload_counts,

    /// <summary>
    /// обрабатывается обращение по размерам контента
    /// </summary>
    [EdEnumDescription(Description = "Размер контента в обращении")]
    progress_in_file_upload_bytes
  }

  /// <summary>
  /// Captions are read once from the enum attributes into a static map when the type is first used.
  /// </summary>
  public static class SendProgressKindExtensions {
    static readonly Dictionary<SendProgressKind, string> _descriptions;

    static SendProgressKindExtensions() {
      EdEnumExtensions.FillPairs<SendProgressKind>(ref _descriptions);
    }
    /// <summary>
    /// Throws KeyNotFoundException for a value that is not a declared member, for example one cast
    /// from an int.
    /// </summary>
    public static string GetCaption(this SendProgressKind source) {
      return _descriptions[source];
    }
  }

}
