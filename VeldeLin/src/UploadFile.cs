/*
 * Packs a file for upload as its name, extension and Base64 content, with an optional signature
 * taken from the caller's signature list.
 */
using IPO_SO_Shared;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace VeldeLin
{
    public sealed class UploadFile : ISoFile
    {
        public string FileName { get; set; }

        public string FileExtension { get; set; }

        public string FileContent { get; set; }

        /// <summary>
        /// Необязательный параметр
        /// </summary>
        public string FileSignature { get; set; }

        /// <summary>
        /// Не предусмотренное пилотом свойство для подписи выгрузки
        /// </summary>
        [JsonIgnore]
        public string Signer { get; set; }

        public void FillBy(string fName, string fExt, string pathToFile, bool applyEds, EdDelo.RkFileSign[] sigs)
        {
            FileName = System.IO.Path.GetFileNameWithoutExtension(fName);
            FileExtension = fExt;
            FileContent = Convert.ToBase64String(System.IO.File.ReadAllBytes(pathToFile));

            // Signatures are skipped when the global setting denies sending them or the caller
            // passes applyEds as false.
            if (AppSettingsHelper.Main.EDS_DenySendSigns || !applyEds)
                return;

            //set sign
            var sign = sigs.FirstOrDefault(x => x.SO_ReadyToSend);
            // sign is the first entry marked ready to send; with none, FileSignature and Signer
            // both become null.
            FileSignature = sign?.Content;
            Signer = sign?.FullSignerStr;
        }
    }
}
