using System;
using System.Collections.Generic;
using System.Linq;

namespace EdExtensions {
  /// <summary>
  /// Подпись значения перечисления для показа пользователю.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class EdEnumDescriptionAttribute : Attribute {
    public string Description { get; set; }
  }

  public static class EdEnumExtensions {
    /// <summary>
    /// Заполняет словарь "значение - подпись" по атрибутам EdEnumDescription или Description
    /// (у значения без атрибута подпись - его имя).
    /// </summary>
    public static void FillPairs<T>(ref Dictionary<T, string> pairs) where T : Enum {
      pairs = new Dictionary<T, string>();
      foreach (var field in typeof(T).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)) {
        var attr = field.GetCustomAttributes(typeof(EdEnumDescriptionAttribute), false).OfType<EdEnumDescriptionAttribute>().FirstOrDefault();
        var d = field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false).OfType<System.ComponentModel.DescriptionAttribute>().FirstOrDefault();
        pairs[(T)field.GetValue(null)] = attr?.Description ?? d?.Description ?? field.Name;
      }
    }
  }
}
