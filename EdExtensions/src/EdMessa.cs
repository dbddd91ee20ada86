/*
 * Extension methods that show modal WinForms message boxes for a string or an exception, each with
 * a fixed icon, a fixed button set and a Russian default caption. The exception overload first
 * reduces the exception to its innermost message through GetRootMessage. The two question methods
 * return the user's answer so callers can branch on it.
 */
using System;
using System.Windows.Forms;

namespace EdExtensions {
  /// <summary>
  /// Сообщения пользователю через MessageBox WinForms.
  /// </summary>
  public static class EdMessa {
    public static void ShowError(this string text, string caption = "Ошибка") {
      MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    /// <summary>
    /// Only the message of the innermost exception is shown, so the texts of wrapping exceptions do
    /// not appear. A null exception shows an empty box, because GetRootMessage returns string.Empty
    /// for null.
    /// </summary>
    public static void ShowError(this Exception exception, string caption = "Ошибка") {
      ShowError(exception.GetRootMessage(), caption);
    }

    public static void ShowWarning(this string text, string caption = "Внимание") {
      MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    public static void ShowInfo(this string text, string caption = "Информация") {
      MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    public static void ShowStop(this string text, string caption = "Стоп") {
      MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
    }

    /// <summary>
    /// Вопрос Да/Нет; true - пользователь ответил "Да".
    /// </summary>
    public static bool IsAgree(this string text, string caption = "Запрос", MessageBoxIcon icon = MessageBoxIcon.Question) {
      // Any answer other than Yes, including No, gives false.
      return MessageBox.Show(text, caption, MessageBoxButtons.YesNo, icon) == DialogResult.Yes;
    }

    /// <summary>
    /// Unlike the other methods, this is not an extension method. Callers compare the returned
    /// DialogResult with Yes, No and Cancel themselves.
    /// </summary>
    public static DialogResult AskYesNoCancel(string text, string caption = "Запрос") {
      return MessageBox.Show(text, caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
    }
  }
}
