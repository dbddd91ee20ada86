/*
 * Wraps one addressee record of an outgoing card for display and selection, keeping a link back to
 * the owning card view model.
 */
namespace IPO_SO {
  using EdWpfPack;
  using IPO_SO_Shared;

  internal sealed class OutRcAddresse : BaseSoViewModel {
    private OutRcViewModel _owner;
    private bool _MarkToSend = false;
    private RedirectToKind _RedirectTo = RedirectToKind.Не_перенаправлять;

    public OutRcAddresse(OutRcViewModel owner, EdDelo.RcAddr dataSource) {
      _owner = owner;
      DataSource = dataSource;
    }

    public bool MarkToSend {
      get => _MarkToSend;
      set {
        SetPropertyCustom(ref _MarkToSend, value);
        // The owner is notified with the class name rather than the property name; a null owner
        // skips this.
        _owner?.OnPropertyChanged(nameof(OutRcAddresse));
      }
    }

    public int Isn { get; set; }

    public string Caption { get; set; }

    public string UNP { get; set; }

    public bool IsOrg { get; set; }

    public EdDelo.RcAddr DataSource { get; }

    public RedirectToKind RedirectTo {
      get => _RedirectTo;
      set {
        // Assigning RedirectTo always overwrites IsOsob, although IsOsob can still be set on its
        // own.
        _RedirectTo = value;
        IsOsob = (_RedirectTo == RedirectToKind.Перенаправить_в_обособленное);
      }
    }

    public bool IsOsob { get; set; } = false;
  }
}
