using EdExtensions;
using System.Collections.Generic;

namespace IPO_SO_Shared {
  /// <summary>
  ///  Состояние обращения в ИПО
  /// </summary>
  public enum SoStatusInIpo {

    /// <summary>
    /// Новое
    /// </summary>
    [EdEnumDescription(Description = "Новое")]
    New,

    /// <summary>
    /// На исполнении
    /// </summary>
    [EdEnumDescription(Description = "На исполнении")]
    Active,

    /// <summary>
    /// Завершено
    /// </summary>
    [EdEnumDescription(Description = "Завершено")]
    Completed,

    /// <summary>
    /// Зарегистрировано
    /// </summary>
    [EdEnumDescription(Description = "Зарегистрировано")]
    Registered,

    /// <summary>
    /// На рассмотрении
    /// </summary>
    [EdEnumDescription(Description = "На рассмотрении")]
    Reg_state,

    /// <summary>
    /// Продублировано
    /// </summary>
    [EdEnumDescription(Description = "Продублировано")]
    Duplicated,

    /// <summary>
    /// В разработке
    /// </summary>
    [EdEnumDescription(Description = "В разработке")]
    InWork,

    /// <summary>
    /// Не определено
    /// </summary>
    [EdEnumDescription(Description = "Не определено?!")]
    Absent

  }

  /// <summary>
  /// Display captions come from the attributes; Absent carries the caption for an undetermined
  /// state.
  /// </summary>
  public static class SoStatusInIpoExtensions {
    static Dictionary<SoStatusInIpo, string> _descriptions;
    static SoStatusInIpoExtensions() {
      EdEnumExtensions.FillPairs<SoStatusInIpo>(ref _descriptions);
    }
    /// <summary>
    /// Throws for an undeclared value.
    /// </summary>
    public static string GetСaption(this SoStatusInIpo source) {
      return _descriptions[source];
    }
  }
}
