/*
 * Lets modes exchange notifications through static events and keeps a shared map of open packet
 * windows, keyed by request id. Events are raised with a null sender, and each raise method does
 * nothing when no handler is attached.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace IPO_SO
{
    /// <summary>
    /// События между режимами: число документов в режиме, запрос обновления режима, смена системных настроек
    /// </summary>
    internal static class Locals
    {
        /// <summary>Открытые окна пакетов по ИД запроса</summary>
        public static Dictionary<int, Window> ViewedPackets { get; } = new Dictionary<int, Window>();

        /// <summary>
        /// Handlers of static events stay attached for the program's lifetime unless they
        /// unsubscribe.
        /// </summary>
        public static event EventHandler<CountArg> OnAppealsCountChanged;
        public static event EventHandler<MainMenuItemKind> OnModeRefreshRequired;
        public static event EventHandler OnSystemSettingsChanged;

        public static void NotifyOnAppealsCountChanged(CountArg arg) => OnAppealsCountChanged?.Invoke(null, arg);

        public static void RaiseOnModeRefreshRequired(MainMenuItemKind mode) => OnModeRefreshRequired?.Invoke(null, mode);

        public static void RaiseOnSystemSettingsChanged() => OnSystemSettingsChanged?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// Carries which mode changed and its new document count; both are set once in the constructor.
    /// </summary>
    internal sealed class CountArg : EventArgs
    {
        public CountArg(MainMenuItemKind mode, int count)
        {
            Mode = mode;
            Count = count;
        }

        public MainMenuItemKind Mode { get; }
        public int Count { get; }
    }
}
