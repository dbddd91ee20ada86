/*
 * Outgoing file: FillBy reads a file from disk into Base64 and, when allowed, attaches the first
 * signature marked ready to send.
 */
using Newtonsoft.Json;
using EdDelo;
using EdExtensions;
using IPO_SO_Shared;
using System;
using System.IO;
using System.Linq;

namespace VeldeLin
{
  public sealed class SO_Out_File : ISoFile
  {
    /// <summary>
    /// В формате Base64
    /// </summary>
    [JsonRequired, JsonProperty("fileContent")]
    public string Content { get; set; }

    [JsonRequired, JsonProperty("fileName")]
    public string Name { get; set; }



    [JsonRequired, JsonProperty("fileExtension")]
    public string Extension { get; set; }

    [JsonProperty("filesignature")]
    public string Signature { get; set; }
    [JsonIgnore]
    public string Signer { get; set; }

    public void FillBy(string fName, string fExt, string pathToFile, bool applyEds, RkFileSign[] sigs)
    {
      // Falls back to the cleaned full name if extracting the name without extension throws.
      string name = fName?.RemoveNonPrintableControlCharacters();
      try
      {
        name = Path.GetFileNameWithoutExtension(fName?.RemoveNonPrintableControlCharacters());
      }
      catch { }
      this.Name = name;
      this.Extension = fExt;
      // Reads the whole file into memory.
      this.Content = Convert.ToBase64String(File.ReadAllBytes(pathToFile));


      // Signing is skipped when settings deny it or applyEds is false; then Signature and Signer
      // keep their earlier values.
      if (AppSettingsHelper.Main.EDS_DenySendSigns || !applyEds) return;


      // sigs must be non-null here.
      var sig = sigs.FirstOrDefault(x => x.SO_ReadyToSend);
      this.Signature = sig?.Content;
      this.Signer = sig?.FullSignerStr;
    }
  }
}
