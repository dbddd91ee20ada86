/*
 * Bindable summary of an outgoing cover document, its number, date, correspondent, notes and
 * signer. Isn starts at 0 and OutDate at null.
 */
namespace IPO_SO {
  using System;
  using IPO_SO_Shared;

  internal sealed class OutRcCoverDoc : BaseSoViewModel {
    private Int32 _Isn = 0;
    private DateTime? _OutDate = null;
    private string _Corresp;
    private string _OutNum;
    private string _Note;
    private string _Annotat;
    private string _Signer;

    public int Isn {
      get => _Isn;
      set => SetPropertyCustom<int>(ref _Isn, value);
    }

    public DateTime? OutDate {
      get => _OutDate;
      set => SetPropertyCustom<DateTime?>(ref _OutDate, value);
    }

    public string Corresp {
      get => _Corresp;
      set => SetPropertyCustom<string>(ref _Corresp, value);
    }

    public string OutNum {
      get => _OutNum;
      set => SetPropertyCustom<string>(ref _OutNum, value);
    }

    public string Note {
      get => _Note;
      set => SetPropertyCustom<string>(ref _Note, value);
    }

    public string Annotat {
      get => _Annotat;
      set => SetPropertyCustom<string>(ref _Annotat, value);
    }

    public string Signer {
      get => _Signer;
      set => SetPropertyCustom<string>(ref _Signer, value);
    }
    /// <summary>
    /// A plain auto-property starting false; unlike the other properties it skips
    /// SetPropertyCustom.
    /// </summary>
    public bool NULL_CORR_NAME_SO { get; set; } = false;
  }
}
