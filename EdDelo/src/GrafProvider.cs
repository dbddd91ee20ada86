/*
 * Fetches a record's file list and single files from a remote service that answers in XML, and
 * writes a downloaded file to disk. Both public methods query baseUrl with the record's isn, parse
 * the reply root, and turn an error flag on it into an exception that carries errmsg when present.
 * GetFileListAsync maps every "file" element to an RcFileInfo. UnloadFileAsync takes the first
 * "file" element, uses IsInsideFolder to check that its name stays under the target folder, and
 * decodes its Base64 "info" element into that path.
 */
using EdExtensions;
using EdModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace EdDelo
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        public async Task<RcFileInfo[]> GetFileListAsync(int rcIsn, bool fillSigContent)
        {
            using (var client = new HttpClient())
            {
                var xml = await client.GetStringAsync(String.Concat(baseUrl, "/?isn=", rcIsn));
                var allFiles = new List<RcFileInfo>();

                if (!String.IsNullOrEmpty(xml))
                {
                    var xfl = XElement.Parse(xml, LoadOptions.None);

                    if (xfl != null)
                    {
                        var xattr = xfl.Attribute("iserr");
                        // A missing attribute means success, and iserr="" or "0" also passes; any
                        // other value, such as "1", throws.
                        var isErr = xattr == null ? false : xattr.Value.Length > 0 && xattr.Value != "0";

                        if (isErr)
                        {
                            xattr = xfl.Attribute("errmsg");

                            throw new Exception(xattr == null ? "Грешка при комуникация с деловодната система" : "Грешка: " + xattr.Value);
                        }

                        foreach (var xitem in xfl.Elements("file"))
                        {
                            // Attributes are trimmed. A missing or non-numeric rcsn gives Isn 0
                            // and a missing text attribute gives an empty string, so no entry is
                            // skipped here.
                            var fl = new RcFileInfo
                            {
                                Isn = Int32.TryParse(xitem.Attribute("rcsn")?.Value.Trim() ?? "0", out int _risn) ? _risn : 0,
                                Filename = xitem.Attribute("filename")?.Value.Trim() ?? "",
                                Filetype = xitem.Attribute("type")?.Value.Trim() ?? "",
                                Filecomm = xitem.Attribute("fcomm")?.Value.Trim() ?? ""
                            };

                            if (fillSigContent)
                            {
                                // Value is the concatenated text of the element and all its
                                // descendants, and it is taken only when the caller asks for it.
                                fl.Content = xitem.Value;
                            }

                            if (String.IsNullOrEmpty(fl.Filename))
                            {
                                fl.Filename = "кms"; // Ще върнем празни файлове с грешка, за да достигнем до деловодния номер
                            }

                            allFiles.Add(fl);
                        }
                    }
                }

                // An empty reply yields an empty array, not an exception.
                return allFiles.ToArray();
            }
        }

        public async Task<string> UnloadFileAsync(int rcIsn, int fileIsn, string targetFolder, bool addGuidFolder = true)
        {
            using (var client = new HttpClient())
            {
                // Only trailing backslashes and spaces are trimmed, so a share or rooted path such
                // as "\\server\share" keeps its leading separators.
                var baseName = targetFolder.TrimEnd(@"\ ".ToCharArray());

                if (addGuidFolder)
                {
                    // A fresh GUID subfolder keeps repeated downloads of the same file name from
                    // landing in the same place.
                    baseName = Path.Combine(baseName, Guid.NewGuid().ToString());
                }

                // nfile selects one file of the record, and the reply is checked with the same
                // iserr/errmsg rules as the list call.
                var xml = await client.GetStringAsync(String.Concat(baseUrl, "/?isn=", rcIsn, "&nfile=", fileIsn));

                if (String.IsNullOrEmpty(xml))
                {
                    throw new Exception("Некоректен резултат от комуникацията с деловодната система");
                }

                var xfl = XElement.Parse(xml, LoadOptions.None);

                if (xfl == null)
                {
                    throw new Exception("Грешка при обработка резултат от комуникацията с деловодната система");
                }

                var xattr = xfl.Attribute("iserr");
                var isErr = xattr == null ? false : xattr.Value.Length > 0 && xattr.Value != "0";

                if (isErr)
                {
                    xattr = xfl.Attribute("errmsg");
                    throw new Exception(xattr == null ? "Грешка при изтегляне на файл" : "Грешка: " + xattr.Value);
                }

                // Only the first "file" element is used; if there is none, fileName is empty and
                // the method returns null.
                var xitem = xfl.Elements("file").FirstOrDefault();

                var fileName = xitem?.Attribute("filename")?.Value.Trim() ?? "";

                if (!String.IsNullOrEmpty(fileName))
                {
                    var unloadFile = Path.Combine(baseName, fileName);

                    // The check runs on the combined path because Path.Combine returns the name
                    // unchanged when it is rooted, and ".." segments in the name are only resolved
                    // inside IsInsideFolder.
                    if (!IsInsideFolder(baseName, unloadFile))
                    {
                        throw new Exception("Грешка при изтегляне на файл - невалидно име на файл");
                    }

                    // The file name may contain subfolders, so the directory of the final path is
                    // created, not just baseName.
                    var unloadFileFolder = Path.GetDirectoryName(unloadFile);

                    if (!// Папката трябва да е валидна и вече да e пресъздадена или да ни успее да създадем папка, или ни успее, но папката да съществува
                    (Directory.CreateDirectory(unloadFileFolder).Exists || Directory.Exists(unloadFileFolder)))
                    {
                        throw new Exception("Грешка при изтегляне на файл - неуспешно създаване на папка");
                    }

                    var xinfo = xitem.Element("info");

                    if (xinfo != null)
                    {
                        // This throws FormatException if the text is not valid Base64.
                        var binArr = Convert.FromBase64String(xinfo.Value);

                        binArr.SaveToFile(unloadFile);
                    }

                    // Callers read the unloaded file, so its path is returned; if the entry has no
                    // "info" element, nothing is written and the result is null.
                    return File.Exists(unloadFile) ? unloadFile : null;
                }

                return null;
            }
        }

        private static bool IsInsideFolder(string folder, string filePath)
        {
            // An empty folder is treated as the current directory. GetFullPath resolves "..", so
            // for folder "C:\out\g" and file "C:\out\g\..\x.txt" the results are "C:\out\g\" and
            // "C:\out\x.txt", which fails the prefix test.
            var folderFull = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);

            if (!folderFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // The trailing separator stops a sibling such as "C:\out\g2\x.txt" from matching
                // the prefix "C:\out\g".
                folderFull += Path.DirectorySeparatorChar;
            }

            var fileFull = Path.GetFullPath(filePath);

            // The prefix match ignores case, and the length test rejects a path equal to the
            // folder itself.
            return fileFull.StartsWith(folderFull, StringComparison.OrdinalIgnoreCase) && fileFull.Length > folderFull.Length;
        }
    }
}
