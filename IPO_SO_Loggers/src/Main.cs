/*
 * Provides one lazily created logger per sealed subclass, writing NLog Trace messages prefixed
 * with the caller's member name. Each subclass passes itself as T, so its logger is named after
 * that subclass. Every write first checks the global LogStatiko.StopLog switch. LogManager changes
 * the NLog configuration at run time.
 */
using System;
using System.Runtime.CompilerServices;
using EdExtensions;
using NLog.Config;

namespace IPO_SO_Loggers
{
   public abstract class LoggerBase<T> : IEdLogger where T : new()
   {
      private static T _instance;

      public static T Instance
      {
         get
         {
            // The outer check skips locking once created; the inner check stops two threads that
            // both passed it from creating two instances.
            if (_instance == null)
            {
               lock (_locker)
               {
                  if (_instance == null)
                     _instance = new T();
               }
            }
            return _instance;
         }
      }

      private readonly NLog.Logger _loggerInstance;

      protected NLog.Logger LoggerInstance { get => _loggerInstance; }

      internal LoggerBase()
      {
         // The logger name is the subclass name, e.g. "CleanerLogger", so NLog rules can target
         // each logger separately.
         _loggerInstance = NLog.LogManager.GetLogger(typeof(T).Name);
      }

      public void Write(string message, [CallerMemberName]string callerMemberName = "")
      {
         // Everything goes out at Trace level, so it appears only while Trace is enabled;
         // Write("done") called from Run logs "Run: done".
         if (!LogStatiko.StopLog)
            LoggerInstance.Trace(callerMemberName + ": " + message);
      }

      public void Write(Exception exception, [CallerMemberName]string callerMemberName = "")
      {
         if (!LogStatiko.StopLog)
            LoggerInstance.Trace(callerMemberName + ": " + exception.GetRootMessage());
      }

      public void Write(string message, Exception exception, [CallerMemberName]string callerMemberName = "")
      {
         // Called from Run, this logs "Run: " plus the text from GetRootMessage, followed by "
         // (message)".
         if (!LogStatiko.StopLog)
            LoggerInstance.Trace(callerMemberName + ": " + exception.GetRootMessage() + " (" + message + ")");
      }

      public void WriteDevLine(string message, [CallerMemberName]string callerMemberName = "")
      {
         if (!LogStatiko.StopLog)
            LoggerInstance.Trace(callerMemberName + ": " + message);
      }

      private static readonly object _locker = new object();
   }

   public static class LogManager
   {
      public static void SetEnableTraceLog(bool value)
      {
         // Only the first logging rule is toggled; with no rules the call does nothing.
         if (NLog.LogManager.Configuration.LoggingRules.Count > 0)
         {
            LoggingRule rule = NLog.LogManager.Configuration.LoggingRules[0];
            if (value)
               rule.EnableLoggingForLevel(NLog.LogLevel.Trace);
            else
               rule.DisableLoggingForLevel(NLog.LogLevel.Trace);

            // Loggers that already exist keep their old levels until this is called.
            NLog.LogManager.ReconfigExistingLoggers();
         }
      }

      /// <summary>Папка логов: переменная logDir, из которой NLog.config строит имя файла</summary>
      public static void SetLogsFolder(string folder)
      {
         NLog.LogManager.Configuration.Variables["logDir"] = folder;
      }
   }

   public sealed class CleanerLogger : LoggerBase<CleanerLogger>
   {
   }

   public sealed class ReceiveLogger : LoggerBase<ReceiveLogger>
   {
   }

   public sealed class Sender_Logger : LoggerBase<Sender_Logger>
   {
   }

   public sealed class Trace__Logger : LoggerBase<Trace__Logger>
   {
   }

   public static class LogStatiko
   {
      /// <summary>
      /// When true, every Write overload drops its message.
      /// </summary>
      public static bool StopLog { get; set; }
   }
}
