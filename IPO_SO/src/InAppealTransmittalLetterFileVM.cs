/*
 * Id-only view model for a transmittal-letter file.
 */
namespace IPO_SO {
  using System;

  internal sealed class InAppealTransmittalLetterFileVM : BaseViewModel {
    public InAppealTransmittalLetterFileVM(Int32 id) : base(id) {
    }
  }
}
