/*
 * Bindable view model for one applicant on an incoming appeal: an id passed to BaseViewModel plus
 * a main-applicant flag and text fields. Every property except OrderNo writes its backing field
 * through SetPropertyCustom, so those assignments take the base class's shared change path.
 */
namespace IPO_SO {
  using System;

  internal sealed class InAppealApplicantVM : BaseViewModel {
    /// <summary>
    /// Starts false, so a newly built applicant is not the main one until IsMain is set.
    /// </summary>
    private bool _IsMain = false;
    private string _Name;
    private string _NP;
    private string _Address;
    private string _PostIndex;
    private string _Notes;
    private string _Email;
    private string _SocKat;
    private string _Status;
    private string _TelNo;
    private string _UNP;
    private string _Signer;
    private string _Country;

    /// <summary>
    /// The id goes only to the base constructor; this class keeps no copy of it.
    /// </summary>
    public InAppealApplicantVM(Int32 id) : base(id) {
    }

    public bool IsMain {
      get { return _IsMain; }
      set {
        SetPropertyCustom<bool>(ref _IsMain, value);
      }
    }

    public string Name {
      get { return _Name; }
      set {
        SetPropertyCustom<string>(ref _Name, value);
      }
    }

    public string NP {
      get { return _NP; }
      set {
        SetPropertyCustom<string>(ref _NP, value);
      }
    }

    public string Address {
      get { return _Address; }
      set {
        SetPropertyCustom<string>(ref _Address, value);
      }
    }

    public string PostIndex {
      get { return _PostIndex; }
      set {
        SetPropertyCustom<string>(ref _PostIndex, value);
      }
    }

    /// <summary>
    /// The public name is Notice, but it reads and writes the _Notes field.
    /// </summary>
    public string Notice {
      get { return _Notes; }
      set {
        SetPropertyCustom<string>(ref _Notes, value);
      }
    }

    public string Email {
      get { return _Email; }
      set {
        SetPropertyCustom<string>(ref _Email, value);
      }
    }

    public string SocKat {
      get { return _SocKat; }
      set {
        SetPropertyCustom<string>(ref _SocKat, value);
      }
    }

    public string Status {
      get { return _Status; }
      set {
        SetPropertyCustom<string>(ref _Status, value);
      }
    }

    public string TelNo {
      get { return _TelNo; }
      set {
        SetPropertyCustom<string>(ref _TelNo, value);
      }
    }

    public string UNP {
      get { return _UNP; }
      set {
        SetPropertyCustom<string>(ref _UNP, value);
      }
    }

    public string Signer {
      get { return _Signer; }
      set {
        SetPropertyCustom<string>(ref _Signer, value);
      }
    }

    public string Country {
      get { return _Country; }
      set {
        SetPropertyCustom<string>(ref _Country, value);
      }
    }

    /// <summary>
    /// A plain auto-property starting at 0; setting it skips SetPropertyCustom, unlike every other
    /// property here.
    /// </summary>
    public int OrderNo { get; set; } = 0;
  }
}
