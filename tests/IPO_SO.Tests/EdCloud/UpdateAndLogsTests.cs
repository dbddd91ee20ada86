/*
 * Tests EdCloud updating and log shipping with a local folder and a local FTP server.
 * UpdateManagerV2 reads a version file and an update zip from the folder and unpacks the zip next
 * to the test assembly only when that version is newer. Log files are picked by last-write month,
 * zipped into a temp folder and uploaded to pyftpdlib started on a free loopback port. Each test
 * removes the folders and files it creates in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EdCloud;
using Xunit;

namespace IPO_SO.Tests.EdCloud {
  public class UpdateAndLogsTests {
    static string NewDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

    [Fact]
    public void UpdateIsTakenFromFolderOnlyWhenNewer() {
      var asm = Assembly.GetExecutingAssembly();
      var v = asm.GetName().Version;
      var src = NewDir();
      var probe = "probe_" + Guid.NewGuid().ToString("N") + ".txt";
      // The zip holds one uniquely named entry, so finding that file beside the assembly proves
      // the unpack took place.
      using (var zip = ZipFile.Open(Path.Combine(src, UpdateManagerV2.UpdateFileName), ZipArchiveMode.Create))
        using (var w = new StreamWriter(zip.CreateEntry(probe).Open())) w.Write("new");
      var target = Path.Combine(Path.GetDirectoryName(asm.Location), probe);
      try {
        File.WriteAllText(Path.Combine(src, UpdateManagerV2.VersionFileName), $"{v.Major + 1}.{v.Minor}");
        Assert.True(new UpdateManagerV2(AppOnFtp._2_SOBR, asm, src).DownloadUpdate());
        Assert.Equal("new", File.ReadAllText(target));

        // Same version as the assembly: not newer, so no update is available and DownloadUpdate
        // declines.
        File.WriteAllText(Path.Combine(src, UpdateManagerV2.VersionFileName), v.ToString());
        var man = new UpdateManagerV2(AppOnFtp._2_SOBR, asm, src);
        Assert.False(man.IsUpdateAvail);
        Assert.False(man.DownloadUpdate());
      } finally {
        File.Delete(target);
        Directory.Delete(src, true);
      }
    }

    [Fact]
    public async Task LogsOfTwoMonthsAreZippedAndUploadedOverFtp() {
      var logs = NewDir();
      var temp = NewDir();
      var ftpRoot = NewDir();
      // Last-write times now, one month back and two months back; only the first two belong to the
      // current and previous month.
      foreach (var (name, months) in new[] { ("cur.log", 0), ("prev.log", -1), ("old.log", -2) }) {
        File.WriteAllText(Path.Combine(logs, name), name);
        File.SetLastWriteTime(Path.Combine(logs, name), DateTime.Now.AddMonths(months));
      }
      EdLogFilesManager.CollectCurrentAndPreviousMonthLogsV2(logs, temp, removeMestoraboti: true, out var zipPath);
      using (var zip = ZipFile.OpenRead(zipPath))
        Assert.Equal(new[] { "cur.log", "prev.log" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
      // The temp folder must hold just the zip, with no copies left behind.
      Assert.Equal(new[] { zipPath }, Directory.GetFileSystemEntries(temp));

      // Локальный FTP-сервер с учётными данными-заглушками
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      var port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      Directory.CreateDirectory(Path.Combine(ftpRoot, "uploads", "so_errors"));
      var ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3",
        $"-m pyftpdlib -i 127.0.0.1 -p {port} -w -d {ftpRoot} -u FTP_USER_PLACEHOLDER -P FTP_PASSWORD_PLACEHOLDER") { UseShellExecute = false, RedirectStandardError = true });
      try {
        // Waits up to about five seconds, 50 tries 100 ms apart, for the server to accept
        // connections.
        for (int i = 0; i < 50; i++) {
          try { using (new TcpClient("127.0.0.1", port)) break; } catch (SocketException) { Thread.Sleep(100); }
        }
        // The uploader takes its FTP address from this variable; finally clears it so later tests
        // do not see it.
        Environment.SetEnvironmentVariable("EDCLOUD_FTP_URL", "ftp://127.0.0.1:" + port);
        await LogUploader.UploadAsync(AppOnFtp._2_SOBR, zipPath, "org", "zip");
        // The upload must land in uploads/so_errors as exactly one file whose name ends with the
        // org and extension arguments.
        var uploaded = Directory.GetFiles(Path.Combine(ftpRoot, "uploads", "so_errors")).Single();
        Assert.EndsWith("_org.zip", uploaded);
        Assert.Equal(File.ReadAllBytes(zipPath), File.ReadAllBytes(uploaded));
      } finally {
        Environment.SetEnvironmentVariable("EDCLOUD_FTP_URL", null);
        ftp.Kill();
        foreach (var d in new[] { logs, temp, ftpRoot }) Directory.Delete(d, true);
      }
    }
  }
}
