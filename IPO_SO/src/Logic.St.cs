/*
 * Process-wide static state for the client. It holds run and mode flags and a static event that
 * asks listeners to switch the main menu mode. It also checks that the downloaded dictionaries
 * exist and reflects the result on the main window. A single reusable wait window is kept here,
 * and the build date is read from an embedded resource. Any code may read or set these members,
 * and nothing here synchronises access.
 */
using System;
using System.IO;
using System.Reflection;
using IPO_SO_Loggers;
using IPO_SO_Shared;
using VeldeLin;
using EdExtensions;

namespace IPO_SO
{
    /// <summary>
    /// Статические переменные из предыдущей версии
    /// </summary>
    internal sealed class Statiko
    {
        public static bool InAdding { get; set; } = false;

        public static AppealActionKind? RAK { get; set; } = null;

        public static string BuildDate { get; set; }

        public const string RTFV1 = "Отчёт для организаций на контроле.txt";
        public const string RTFV2 = "Отчет для организаций на контроле.txt";
        public const string APL_CONS_FILENAME = "Результат рассмотрения обращения.txt";

        /// <summary>
        /// Меняется по ходу работы программы. Если флаг поднят, то выполняется какое-то действие и повторить команду нельзя, меняются кнопки ввода и т.д
        /// </summary>
        public static bool IsRunning { get; set; } = false;

        public static bool ShowAllToSend { get; set; } = false;

        public static event EventHandler<MainMenuItemKind> OnModeNeedChanged;
        public static void RaiseOnModeNeedChanged(MainMenuItemKind mk)
        {
            // The sender is null because the event is static; with no subscribers the call does
            // nothing.
            OnModeNeedChanged?.Invoke(null, mk);
        }

        private static bool _DictionariesLoaded = false;
        public static bool DictionariesLoaded
        {
            get => _DictionariesLoaded;
            set
            {
                _DictionariesLoaded = value;
                // Setting the flag writes the main window's failure text, so MyMainWindow.Instance
                // must already exist. True clears that text, and false asks the user to download
                // the missing dictionaries.
                MyMainWindow.Instance._vm.MainFailText = value ? "" : "Скачайте отсутствующие справочники";
            }
        }

        public static void CheckDictionaries(bool goToMode, bool showMsg)
        {
            // The condition reduces to returning when not connected or when the current user owns
            // the database, so only connected non-owners reach the check.
            if (!DatabaseLogic.IpoConnected || (DatabaseLogic.IpoConnected && DatabaseLogic.CurrentUserIsDbOwner)) return; //сюда все не админы на анонимном подключении

            DictionariesContainer.InitDictionaries();

            // The result goes through the DictionariesLoaded setter, which also updates the main
            // window text. The warning appears only when showMsg is set.
            DictionariesLoaded = DictionariesContainer.IsAllFilesExists();
            if (!DictionariesLoaded)
            {
                if (showMsg) EdMessa.ShowWarning("Для работы с документами скачайте отсутствующие справочники.", "Внимание");
            }
        }

        // object, not WaitWindow: the other members stay usable where WPF is absent (the tests under Mono)
        static object _ww;

        public static void ShowWaitWindow()
        {
            // One window is created on first use and reused afterwards.
            if (_ww == null) _ww = new WaitWindow();
            ((WaitWindow)_ww).Show();
        }
        public static void HideWaitWindow()
        {
            // Hiding rather than closing keeps the same instance available for the next Show;
            // before any Show this does nothing.
            if (_ww != null) ((WaitWindow)_ww).Visibility = System.Windows.Visibility.Hidden;
        }

        public static string ReadBuildDate()
        {
            string result = "---";
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                string resName = "IPO_SO.Resources.BuildDate.txt";
                using (Stream stream = assembly.GetManifestResourceStream(resName))
                using (StreamReader reader = new StreamReader(stream))
                {
                    string text = reader.ReadToEnd();

                    // Keeps the text before the first comma, so "X,Y" gives "X". A missing
                    // resource or text with no comma throws, and the catch logs the error and
                    // returns "---".
                    result = text.Substring(0, text.IndexOf(','));
                }
            }
            catch (Exception exception)
            {
                Trace__Logger.Instance.Write("Ошибка при получении даты/времени сборки: " + exception.GetRootMessage(), "ReadBuildDate");
            }
            return result;
        }
    }
}
