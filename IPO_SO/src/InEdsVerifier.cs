/*
 * Lets a user check the electronic signature of an incoming appeal file. VerifyByUserClick reads
 * the file's name, stored content and base64 signature. It writes the content, and the signature
 * as a .ps7 file beside it, into a new GUID-named temp folder, then passes both paths to the PKCS
 * info window. Any failure is logged and shown as an error rather than thrown. PathInFolder
 * resolves each written file's full path inside that temp folder.
 */
using EdCryptoW.CryptAPI.Avest;
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using System;
using System.IO;
using System.Linq;

namespace IPO_SO {
    static class InEdsVerifier {
        public static void VerifyByUserClick(InAppealFileVM fileViewModel) {
            try {
                using (var context = DCC.Get()) {
                    context.DisableProxiesAndLazyLoading();
                    var in_file = context.Table_Appeals_Files
                        .Where(x => x.Id == fileViewModel.Id)
                        .Select(x => new { x.NAME, x.EXTENSION, fid = x.FILE_DATA.Id, sid = x.SIGNATURE.Id })
                        .FirstOrDefault();

                    // When the file row, its data or its signature is missing, nothing is shown
                    // and no message is given.
                    if (in_file != null) {
                        var in_file_data = context.Table_Appeals_Files_Datas
                            .Where(x => x.Id == in_file.fid)
                            .FirstOrDefault();

                        var in_file_signature = context.Table_Signatures
                            .Where(x => x.Id == in_file.sid)
                            .FirstOrDefault();

                        if (in_file_data != null && in_file_signature != null) {
                            // A new folder per click keeps the files of separate checks apart.
                            var tempFolder = Path.Combine(AppFolders.PathToTemp, Guid.NewGuid().ToString().ToUpper());
                            Directory.CreateDirectory(tempFolder);

                            var filePath = PathInFolder(tempFolder, in_file.NAME + in_file.EXTENSION);
                            File.WriteAllBytes(filePath, in_file_data.FILE_CONTENT);

                            // The signature is kept as base64 text. A malformed value throws
                            // FormatException, which is caught below.
                            var signatureBytes = Convert.FromBase64String(in_file_signature.CONTENT);
                            var signaturePath = PathInFolder(tempFolder, in_file.NAME + in_file.EXTENSION + ".ps7");
                            File.WriteAllBytes(signaturePath, signatureBytes);

                            WindowHelper.ShowPkcsMessageInfo(MyMainWindow.Instance, filePath, null, signaturePath);
                        }
                    }
                }

            }
            catch (Exception exc) {
                Trace__Logger.Instance.Write(exc);
                EdMessa.ShowError(exc, "Проверка ЭЦП");
            }
        }

        private static string PathInFolder(string folder, string fileName) {
            // Path.GetFileName drops any directory parts of the stored name, so a name such as
            // "..\x.pdf" becomes "x.pdf". The parent comparison then throws if the resolved path
            // does not sit directly in the folder.
            var fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var fullPath = Path.GetFullPath(Path.Combine(fullFolder, Path.GetFileName(fileName ?? string.Empty)));
            var parent = Path.GetDirectoryName(fullPath);
            if (parent == null || !string.Equals(parent.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), fullFolder, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Недопустимое имя файла: " + fileName);
            return fullPath;
        }
    }
}
