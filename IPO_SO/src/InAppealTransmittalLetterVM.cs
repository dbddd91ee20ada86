/*
 * Plain data holder for a transmittal letter attached to an incoming appeal.
 */
namespace IPO_SO {
  using System;
  using System.Collections.Generic;

  internal sealed class InAppealTransmittalLetterVM : BaseViewModel {
    public InAppealTransmittalLetterVM(Int32 id) : base(id) {
    }

    public DateTime? Date { get; set; } = null;

    public string OrgFromFullName { get; set; } = null;

    public string OrgToFullName { get; set; } = null;

    public string Person { get; set; } = null;

    public string LetterId { get; set; } = null;

    public string Text { get; set; } = null;

    /// <summary>
    /// FilesCnt and Files are set separately; nothing here keeps the count equal to the list
    /// length.
    /// </summary>
    public int FilesCnt { get; set; } = 0;

    public List<InAppealTransmittalLetterFileVM> Files { get; set; } = null;
  }
}
