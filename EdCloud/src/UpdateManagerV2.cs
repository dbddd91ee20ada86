/*
 * Checks an update source for a newer version and installs it by unpacking an archive beside a
 * given assembly. A null or empty directory selects the application's FTP update folder; otherwise
 * files come from that directory. IsUpdateAvail parses version.txt and stores the result for
 * InformIfUpdateAvailable's message, while DownloadUpdate and ProcessUpdate fetch update.zip and
 * pass its bytes to Install.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using EdExtensions;
using EdModels;

namespace EdCloud
{
    /// <summary>
    /// The update folder (local or on FTP) holds version.txt ("major.minor[.build.revision]") and
    /// update.zip with the program's files, which are unpacked beside the given assembly.
    /// </summary>
    public sealed class UpdateManagerV2 : IDisposable
    {
        public const string VersionFileName = "version.txt";
        public const string UpdateFileName = "update.zip";

        private readonly AppVersionInfo _curVersion;
        private readonly string _exeDir;
        /// <summary>
        /// Set by each IsUpdateAvail read; stays null until the first check.
        /// </summary>
        private AppVersionInfo _newVersion;

        private AppOnFtp _app;
        private string _localDir;
        private bool _useFtp;
        public bool SuccessUpdateFlag;


        public UpdateManagerV2(AppOnFtp app, Assembly asm, string localDir)
        {
            _app = app;
            _curVersion = asm.GetVersion();
            _exeDir = Path.GetDirectoryName(asm.Location);
            _localDir = localDir;
            // The choice between FTP and directory is fixed here for the instance's whole life.
            _useFtp = string.IsNullOrEmpty(localDir);
        }


        public void ProcessUpdate()
        {
            // Cleared first so that an exception while reading or extracting leaves the flag
            // false.
            SuccessUpdateFlag = false;
            if (_useFtp) {
                ProcessUpdateFromFtp();
            } else {
                ProcessUpdateFromDir();
            }
        }


        /// <summary>
        /// True when the source holds a version newer than the assembly's; reads the source on every call.
        /// </summary>
        public bool IsUpdateAvail
        {
            get
            {
                _newVersion = new AppVersionInfo(Encoding.UTF8.GetString(ReadFromSource(VersionFileName)));
                // A positive comparison means the source version is strictly newer; an equal
                // version gives false.
                return _newVersion.CompareTo(_curVersion) > 0;
            }
        }


        public bool DownloadUpdate()
        {
            if (!IsUpdateAvail) return false;
            // Runs only after the version check, so the source is read twice: version.txt, then
            // update.zip.
            ProcessUpdate();
            return SuccessUpdateFlag;
        }


        /// <summary>
        /// Сообщает о новой версии; при askToDownload предлагает сразу её загрузить.
        /// </summary>
        public void InformIfUpdateAvailable(bool askToDownload)
        {
            if (!IsUpdateAvail) return;
            // Relies on _newVersion having just been set by the IsUpdateAvail call above.
            var text = $"Доступна новая версия {_newVersion} (текущая {_curVersion}).";
            if (!askToDownload)
                text.ShowInfo();
            else if ((text + " Загрузить обновление?").IsAgree() && DownloadUpdate())
                "Обновление успешно завершено. Перезапустите модуль.".ShowInfo();
        }


        private byte[] ReadFromSource(string fileName)
            => _useFtp ? ReadFromFtp(fileName) : ReadFromDir(fileName);


        private byte[] ReadFromFtp(string fileName)
        {
            using (var wc = Clients.WebClientHelperV2.GetNew())
                return wc.DownloadData(FtpUrls._main_url + _app.GetUpdateFolder() + "/" + fileName);
        }


        private byte[] ReadFromDir(string fileName)
            => File.ReadAllBytes(Path.Combine(_localDir, fileName));


        private void ProcessUpdateFromFtp()
        {
            Install(ReadFromFtp(UpdateFileName));
        }


        private void ProcessUpdateFromDir()
        {
            Install(ReadFromDir(UpdateFileName));
        }


        private void Install(byte[] zip)
        {
            using (var archive = new ZipArchive(new MemoryStream(zip)))
                foreach (var entry in archive.Entries)
                {
                    // Entries with an empty Name are directory records; the folders they describe
                    // are created on demand for the files inside them.
                    if (entry.Name.Length == 0) continue;   // папка
                    // FullName keeps the archive's subfolders, so files land in matching folders
                    // under the assembly directory.
                    var path = Path.Combine(_exeDir, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // Запущенный файл нельзя перезаписать, но можно переименовать
                    if (File.Exists(path))
                    {
                        // Any earlier .old copy is deleted first because Move throws when the
                        // target exists; only the latest previous file is kept.
                        File.Delete(path + ".old");
                        File.Move(path, path + ".old");
                    }
                    entry.ExtractToFile(path);
                }
            // Reached only when every entry has been extracted; a failure partway leaves earlier
            // files replaced and the flag false.
            SuccessUpdateFlag = true;
        }

        public void Dispose()
        {
        }
    }
}
