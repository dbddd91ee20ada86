/*
 * Independent general-purpose extension helpers. They reduce an exception chain to its deepest
 * message, read display captions of enum values from attributes, and do a few one-line conversions
 * and checks. GetRootMessage is the method the message-box helpers rely on.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace EdExtensions {
  public static class Exts_General {
    /// <summary>
    /// Текст самого внутреннего исключения цепочки (у AggregateException - первого вложенного).
    /// </summary>
    public static string GetRootMessage(this Exception exception) {
      if (exception == null) return string.Empty;
      var root = exception;
      while (true) {
        // For an AggregateException only the first inner exception is followed, so the messages of
        // its other inner exceptions are dropped. For example, Aggregate(A with inner B, C) yields
        // the message of B.
        if (root is AggregateException ae && ae.InnerExceptions.Count > 0)
          root = ae.InnerExceptions[0];
        else if (root.InnerException != null)
          root = root.InnerException;
        else
          break;
      }
      return root.Message;
    }

    /// <summary>
    /// Подпись значения перечисления: [Description], [EdEnumDescription], иначе имя значения.
    /// </summary>
    public static string GetDescription<T>(this T value) where T : Enum {
      // A value with no named field, such as a flag combination or an undefined number, prints as
      // text that GetField does not find, so that text is returned as is. Description takes
      // precedence over EdEnumDescription.
      var field = typeof(T).GetField(value.ToString());
      if (field == null) return value.ToString();
      var d = field.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault();
      if (d != null) return d.Description;
      var ed = field.GetCustomAttributes(typeof(EdEnumDescriptionAttribute), false).OfType<EdEnumDescriptionAttribute>().FirstOrDefault();
      return ed?.Description ?? value.ToString();
    }

    public static string ToHumanStr(this bool value) {
      return value ? "Да" : "Нет";
    }

    public static bool IsDigit(this char value) {
      return char.IsDigit(value);
    }

    public static void SaveToFile(this byte[] content, string path) {
      File.WriteAllBytes(path, content);
    }

    /// <summary>
    /// Вхождение значения в набор.
    /// </summary>
    public static bool MemberOf<T>(this T value, params T[] set) {
      // A null set gives false instead of throwing. Contains compares with the default equality
      // comparer of T, so a null value matches a null element.
      return set != null && set.Contains(value);
    }
  }
}
