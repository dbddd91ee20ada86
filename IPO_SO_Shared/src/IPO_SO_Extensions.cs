using System.Linq;

namespace IPO_SO_Shared {
  public static class IPO_SO_Extensions {
    /// <summary>
    /// Выдает признак "не заполнено" по набору данных
    /// </summary>
    /// <param name="fields"></param>
    /// <param name="fieldsNames"></param>
    /// <param name="emptyFields"></param>
    /// <returns></returns>
    public static bool IsNotFilled(this string[] fields, string[] fieldsNames, out string emptyFields) {
      emptyFields = string.Empty;
      for (int i = 0; i < fields.Length; i++) {
        if (string.IsNullOrEmpty(fields[i])) {
          if (!string.IsNullOrEmpty(emptyFields))
            emptyFields += ", ";
          emptyFields += fieldsNames[i];
        }
      }
      return !string.IsNullOrEmpty(emptyFields);
    }

    /// <summary>
    /// Выдает признак что строка является корректным УНП
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public static bool IsCorrectUnp(this string source) {
      if (string.IsNullOrEmpty(source))
        return false;
      //2021-12-29 в связи с тем, что поиск выдает нам оболенную версию УНП 9-значную
      //приходится доработать метод так, чтобы признавал 9-значный УНП валидным
      uint test;
      return (source.Length == 9 && uint.TryParse(source, out test));
    }

    /// <summary>
    /// maxLen must be at least 3. The result keeps maxLen characters in total, for example 47
    /// characters plus "..." when maxLen is 50.
    /// </summary>
    public static string CutStringBy(this string source, int maxLen = 50) {
      if (string.IsNullOrEmpty(source))
        return source;
      else if (source.Length <= maxLen)
        return source;
      else {
        var result = source.Substring(0, maxLen - 3) + "...";
        return result;
      }
    }

    /// <summary>
    /// Compares sets, not lists: duplicates and order are ignored, so {1,1,2} equals {2,1}. Null
    /// arrays throw.
    /// </summary>
    public static bool IsListsEquals<T>(this T[] list1, T[] list2) {
      var l1 = list1.Except(list2).Any();
      var l2 = list2.Except(list1).Any();
      return (!l1 && !l2);
    }
  }
}
