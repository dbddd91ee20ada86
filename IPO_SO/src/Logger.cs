/*
 * Static wrappers that forward messages and exceptions to the shared Trace__Logger instance.
 */
using System;
using System.Runtime.CompilerServices;
using IPO_SO_Loggers;

namespace IPO_SO
{
    /// <summary>
    /// Общий журнал (Trace__Logger)
    /// </summary>
    internal static class Logger
    {
        /// <summary>
        /// When omitted, the second argument is filled in automatically with the calling member's
        /// name.
        /// </summary>
        public static void Write(string message, [CallerMemberName] string callerMemberName = "") => Trace__Logger.Instance.Write(message, callerMemberName);

        public static void Write(Exception exception, string message) => Trace__Logger.Instance.Write(message, exception);
    }
}
