using Newtonsoft.Json;
using System.Collections.Generic;

namespace VeldeLin
{
  /// <summary>
  /// Outgoing transmittal letter. The person, text and Id are required when JSON is read.
  /// </summary>
  public sealed class TransmittalLetter
  {

    [JsonRequired]
    public string TransmittalLetterPerson { get; set; }

    /// <summary>
    /// Содержимое
    /// </summary>
    [JsonRequired]
    public string TransmittalLetterText { get; set; }

    /// <summary>
    ///Сопроводительное письмо ID
    /// </summary>
    [JsonRequired]
    public string TransmittalLetterId { get; set; }

    /// <summary>
    /// Файл
    /// </summary>
    public UploadFile TransmittalFile { get; set; }


    /// <summary>
    /// Файлы
    /// </summary>
    public List<UploadFile> TransmittalFiles { get; set; }


    public string TransmittalLetterDate { get; set; }



  }
}
