using System;
using System.IO;
using System.Runtime.CompilerServices;
using IPO_SO_Loggers;
using NLog.Config;
using Xunit;

namespace IPO_SO.Tests.Base {
  public class LoggersTests {
    static string ShippedConfig([CallerFilePath] string here = "") =>
      Path.Combine(Path.GetDirectoryName(here), "..", "..", "..", "004_IPOSO", "NLog.config");

    [Fact]
    public void LoggersWriteThroughShippedConfigAndTraceCanBeSwitchedOff() {
      // NLog.config, который поставляется с программой (004_IPOSO); ${basedir} - папка тестов
      var root = AppDomain.CurrentDomain.BaseDirectory;
      var cfg = ShippedConfig();
      NLog.LogManager.Configuration = new XmlLoggingConfiguration(cfg);
      var log = Path.Combine(root, "LOGS", DateTime.Now.ToString("yyyy-MM-dd") + ".log");

      var id = Guid.NewGuid().ToString("N");
      Sender_Logger.Instance.Write(id + " 1", "Send");
      LogManager.SetEnableTraceLog(false);
      Sender_Logger.Instance.Write(id + " 2", "Send");
      LogManager.SetEnableTraceLog(true);
      Sender_Logger.Instance.Write(id + " 3", "Send");
      NLog.LogManager.Flush();

      var text = File.ReadAllText(log);
      Assert.Contains("Sender_Logger Send: " + id + " 1", text);
      Assert.DoesNotContain(id + " 2", text);
      Assert.Contains("Sender_Logger Send: " + id + " 3", text);
    }
  }
}
