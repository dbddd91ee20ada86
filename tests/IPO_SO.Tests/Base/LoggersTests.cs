/*
 * Checks, against the NLog.config shipped with the program, that Sender_Logger writes into the
 * date-named log file under the data folder's LOGS, and that messages written while trace logging
 * is switched off never reach the file.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using IPO_SO_Loggers;
using IPO_SO_Shared;
using NLog.Config;
using Xunit;

// Папки (AppFolders) и настройка NLog - общие для всех тестов: тесты идут по одному
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IPO_SO.Tests.Base {
  public class LoggersTests {
    /// <summary>
    /// CallerFilePath fills in this source file's path at compile time, so the config is found from
    /// the source tree: three folders up from Base, then IPO_SO/NLog.config.
    /// </summary>
    static string ShippedConfig([CallerFilePath] string here = "") =>
      Path.Combine(Path.GetDirectoryName(here), "..", "..", "..", "IPO_SO", "NLog.config");

    [Fact]
    public void LoggersWriteThroughShippedConfigToDataDirAndTraceCanBeSwitchedOff() {
      // NLog.config, который поставляется с программой (IPO_SO); логи - в LOGS папки -dataDir=
      NLog.LogManager.Configuration = new XmlLoggingConfiguration(ShippedConfig());
      AppFolders.SetExecutableFolder(Path.Combine(Path.GetTempPath(), "ipo_so_logs_" + Guid.NewGuid().ToString("N")));
      var log = Path.Combine(AppFolders.PathToLogs, DateTime.Now.ToString("yyyy-MM-dd") + ".log");

      var id = Guid.NewGuid().ToString("N");
      Sender_Logger.Instance.Write(id + " 1", "Send");
      LogManager.SetEnableTraceLog(false);
      Sender_Logger.Instance.Write(id + " 2", "Send");
      LogManager.SetEnableTraceLog(true);
      Sender_Logger.Instance.Write(id + " 3", "Send");
      // Flush before reading, so that targets which buffer have written everything to the file.
      NLog.LogManager.Flush();

      var text = File.ReadAllText(log);
      Assert.Contains("Sender_Logger Send: " + id + " 1", text);
      // Message 2 was written with trace switched off, so none of it may appear, not even without
      // the prefix.
      Assert.DoesNotContain(id + " 2", text);
      Assert.Contains("Sender_Logger Send: " + id + " 3", text);
    }
  }
}
