using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace EdCloud
{
    /// <summary>
    /// Logs of the current and previous month (by the file's last write time) are collected;
    /// older ones are cleared.
    /// </summary>
    public static class EdLogFilesManager
    {
        private static DateTime Since
            => new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(-1);


        /// <summary>
        /// Копирует логи в новую папку внутри tempDir и открывает её.
        /// </summary>
        public static void CollectCurrentAndPreviousMonthLogs(string logsDir, string tempDir)
            => Process.Start(CopyLogs(logsDir, tempDir));


        /// <summary>
        /// Упаковывает логи в zip рядом с рабочей папкой; removeMestoraboti удаляет рабочую папку.
        /// </summary>
        public static void CollectCurrentAndPreviousMonthLogsV2(string logsDir, string tempDir, bool removeMestoraboti, out string zipPath)
        {
            var dir = CopyLogs(logsDir, tempDir);
            zipPath = dir + ".zip";
            ZipFile.CreateFromDirectory(dir, zipPath);
            if (removeMestoraboti)
                Directory.Delete(dir, true);
        }


        public static void ClearOldLogs(string logsDir)
        {
            foreach (var file in Directory.GetFiles(logsDir, "*", SearchOption.AllDirectories).Where(f => File.GetLastWriteTime(f) < Since))
                File.Delete(file);
        }


        private static string CopyLogs(string logsDir, string tempDir)
        {
            var dir = Path.Combine(tempDir, "LOGS_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
            foreach (var file in Directory.GetFiles(logsDir, "*", SearchOption.AllDirectories).Where(f => File.GetLastWriteTime(f) >= Since))
            {
                var target = Path.Combine(dir, file.Substring(logsDir.Length).TrimStart('\\', '/'));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
