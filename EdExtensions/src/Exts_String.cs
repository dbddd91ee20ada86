/*
 * String helpers used across the program. They provide ordinal case-insensitive comparisons,
 * removal of quotes, control characters and invalid file-name characters, truncation, and
 * conversion to UTF-8 bytes with a byte order mark or to a read-only SecureString. None of the
 * methods throws on a null source: each one either passes null through, returns false, or treats
 * null as empty.
 */
using System;
using System.Linq;
using System.Security;
using System.Text;

namespace EdExtensions {
  public static class Exts_String {
    public static bool EqualsIgnoreCase(this string source, string value) {
      // Here two nulls are equal, and a null compared with a non-null string is unequal. The other
      // comparisons return false for any null.
      return string.Equals(source, value, StringComparison.OrdinalIgnoreCase);
    }

    public static string EmptyToNull(this string source) {
      return string.IsNullOrEmpty(source) ? null : source;
    }

    public static bool ContainsIgnoreCase(this string source, string value) {
      if (source == null || value == null) return false;
      return source.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    public static bool StartsWithIgnoreCase(this string source, string value) {
      if (source == null || value == null) return false;
      return source.StartsWith(value, StringComparison.OrdinalIgnoreCase);
    }

    public static bool EndsWithIgnoreCase(this string source, string value) {
      if (source == null || value == null) return false;
      return source.EndsWith(value, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Убирает двойные кавычки (ответ сервера с одиночной строкой приходит в кавычках).
    /// </summary>
    public static string DeleteQuotesOnly(this string source) {
      return source?.Replace("\"", string.Empty);
    }

    /// <summary>
    /// Заменяет символы, недопустимые в имени файла.
    /// </summary>
    public static string ReplaceInvalidFileNameChars(this string source, string replacement) {
      // The text is split at every invalid character and joined back with the replacement, so each
      // such character becomes one replacement. For example, "a:b?c" with "_" gives "a_b_c".
      return source == null ? null : string.Join(replacement, source.Split(System.IO.Path.GetInvalidFileNameChars()));
    }

    /// <summary>
    /// Первые count символов строки.
    /// </summary>
    public static string TakeFirst(this string source, int count) {
      // A count at or above the length returns the same string. For example, "abcdef" with 3 gives
      // "abc". A negative count with a non-null source makes Substring throw
      // ArgumentOutOfRangeException.
      if (source == null || source.Length <= count) return source;
      return source.Substring(0, count);
    }

    public static byte[] GetAsUtf8BomByteArray(this string source) {
      // The UTF-8 preamble (EF BB BF) is put before the text, so the result is at least three
      // bytes long, even for null.
      return Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(source ?? string.Empty)).ToArray();
    }

    /// <summary>
    /// Убирает управляющие символы, оставляя переводы строк и табуляцию.
    /// </summary>
    public static string RemoveNonPrintableControlCharacters(this string source) {
      if (source == null) return null;
      // char.IsControl covers the C0 and C1 control ranges. Among those characters, only carriage
      // return, line feed and tab are kept.
      return new string(source.Where(c => !char.IsControl(c) || c == '\r' || c == '\n' || c == '\t').ToArray());
    }

    public static SecureString ToSecureString(this string source) {
      var result = new SecureString();
      foreach (var c in source ?? string.Empty)
        result.AppendChar(c);
      // After MakeReadOnly, further AppendChar or other changes throw. Disposing the result is
      // left to the caller.
      result.MakeReadOnly();
      return result;
    }
  }
}
