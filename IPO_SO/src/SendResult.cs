namespace IPO_SO {
  using IPO_SO_Shared;
  using System;
  using System.Net;

  /// <summary>
  /// Plain holder for the outcome of one send. Every field is nullable, so a send that never got a
  /// reply keeps ReceiveDate and ResponseCode null.
  /// </summary>
  internal sealed class SendResult {
    public DateTime? SendDate { get; set; }

    public DateTime? ReceiveDate { get; set; }

    public HttpStatusCode? ResponseCode { get; set; }

    public string ResponseCodeStr { get; set; }

    public String Response { get; set; }
  }
}
