/*
 * Read-only description of an incoming appeal: the constructor stores the raw values once and
 * turns the two integer codes into reference items through cached lookups.
 */
namespace IPO_SO {
  using System;
  using IPO_SO_Shared;
  using VeldeLin;

  internal sealed class InAppealInfo {
    internal InAppealInfo(int inAppealId, string idn,
    int appealKind, int appealType,
    string senderName, AppealSenderCategoryKind senderCategory,
    string sedRegNum, DateTime? sedRegDat) {
      InAppealId = inAppealId;
      IDN = idn;
      // The integer codes are not kept; only the items found for them are stored and exposed.
      AppealKind = ReAppealViewTypes_SPR.Instance.FindByCodeUsingCache(appealKind);
      AppealType = ReAppealTypes_SPR.Instance.FindByCodeUsingCache(appealType);
      SenderName = senderName;
      SenderCategory = senderCategory;
      SedRegNum = sedRegNum;
      SedRegDat = sedRegDat;
    }

    public int InAppealId { get; }
    public string IDN { get; }
    public ReAppealViewTypes_ITEM AppealKind { get; }
    public ReAppealTypes_ITEM AppealType { get; }
    public string SenderName { get; }
    public AppealSenderCategoryKind SenderCategory { get; }
    public string SedRegNum { get; }
    public DateTime? SedRegDat { get; }
  }
}
