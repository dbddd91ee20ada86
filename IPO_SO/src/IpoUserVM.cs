/*
 * User record with its organisation link, logins and a set of access flags. All properties are
 * plain auto-properties, so none of them goes through SetPropertyCustom.
 */
namespace IPO_SO {
  using System;

  internal sealed class IpoUserVM : BaseViewModel {
    public IpoUserVM(Int32 id) : base(id) {
    }

    public Int32 OrgId { get; set; }

    public Guid OrgClientId { get; set; }

    public string OrgName { get; set; }

    public bool IsDeleted { get; set; }

    public string ServerLogin { get; set; }

    public string IpoLogin { get; set; }

    public string FIO { get; set; }

    /// <summary>
    /// The R-prefixed flags are independent booleans; nothing in this class ties one flag to
    /// another.
    /// </summary>
    public bool R10_OutboxAccess { get; set; }
    public bool R20_OutboxAccessDocsByUser { get; set; }

    public bool R30_InboxAccess { get; set; }
    public bool R40_InboxAccessDocsByUser { get; set; }

    public bool R50_InboxAccessCanReceive { get; set; }

    public bool R60_IS_TECHNOLOG { get; set; }
  }
}
