using EdExtensions;
using System.Collections.Generic;

namespace IPO_SO_Shared {

  /// <summary>
  /// Типы переключения единиц прогресс барра.
  /// </summary>
  public enum SendProgressKind {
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
    public static string GetСaption(this SendProgressKind source) {
      return _descriptions[source];
    }
  }

}
