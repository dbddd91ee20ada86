/*
 * Bindable record of one send to an addressee, with all five properties updated through
 * SetPropertyCustom.
 */
namespace IPO_SO {
  using System;
  using System.Net;
  using IPO_SO_Shared;

  internal sealed class OutRcAddresseSentVM : BaseSoViewModel {
    private string _AddresseName;
    /// <summary>
    /// DateSent is non-nullable, while DateResponse and ResponseCode are nullable and stay null
    /// until assigned.
    /// </summary>
    private DateTime _DateSent;
    private DateTime? _DateResponse;
    private HttpStatusCode? _ResponseCode;
    private string _Response;

    public string AddresseName {
      get => _AddresseName;
      set => SetPropertyCustom<string>(ref _AddresseName, value);
    }

    public DateTime DateSent {
      get => _DateSent;
      set => SetPropertyCustom<DateTime>(ref _DateSent, value);
    }

    public DateTime? DateResponse {
      get => _DateResponse;
      set => SetPropertyCustom<DateTime?>(ref _DateResponse, value);
    }

    public HttpStatusCode? ResponseCode {
      get => _ResponseCode;
      set => SetPropertyCustom<HttpStatusCode?>(ref _ResponseCode, value);
    }

    public string Response {
      get => _Response;
      set => SetPropertyCustom<string>(ref _Response, value);
    }
  }
}
