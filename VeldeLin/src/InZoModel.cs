using System;

namespace VeldeLin
{
  /// <summary>
  /// Incoming electronic message about an appeal. responseId and requestId are optional links.
  /// </summary>
  public sealed class InZoModel
  {
    /// <summary>
    /// Id основного ответа
    /// </summary>
    public Guid? responseId { get; set; }
    /// <summary>
    /// Id основного запроса
    /// </summary>
    public Guid? requestId { get; set; }

    public Guid id { get; set; }

    /// <summary>
    ///  отправитель
    /// </summary>
    public InRequestToOrg sender { get; set; }
    /// <summary>
    /// получатель
    /// </summary>
    public InRequestToOrg receiver { get; set; }
    /// <summary>
    ///  регистрационный номер обращения гражданина
    /// </summary>
    public string appealRegNumber { get; set; }
    /// <summary>
    /// текст
    /// </summary>
    public string content { get; set; }
    /// <summary>
    /// файлы
    /// </summary>
    public InRequestToFile[] contentFiles { get; set; }
    /// <summary>
    /// Дата и время регистрации ЭЗО
    /// </summary>
    public DateTime createDate { get; set; }
    /// <summary>
    /// Signature of the message together with text that describes the signer.
    /// </summary>
    public string signature { get; set; }
    public string signerInfo { get; set; }
  }
}
