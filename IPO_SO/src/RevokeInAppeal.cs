/*
 * Immutable record of a revocation within an appeal; the constructor copies identifiers, sender,
 * content and status, and preformats RcInfo.
 */
using IPO_SO_Shared;
using System;

namespace IPO_SO
{
    internal sealed class RevokeInAppeal
    {
        internal RevokeInAppeal(int id, string idNumber, DateTime date, AppealSenderCategoryKind senderCategory, string sender, string content, int? isn, SoStatusInIpo ssii, string rcNum, DateTime? rcDat)
        {
            Id = id;
            IdNumber = idNumber;
            Date = date;
            SenderCategory = senderCategory;
            Sender = sender;
            Content = content;
            Isn = isn;
            SSII = ssii;

            // RcInfo is set only when rcDat has a value, as ' (№' + rcNum + ' от ' +
            // culture-dependent short date + ')'; otherwise it stays null.
            if (rcDat.HasValue) RcInfo = " (№" + rcNum + " от " + rcDat.Value.ToShortDateString() + ")";
        }
        public int Id { get; }
        public string IdNumber { get; }
        public DateTime Date { get; }
        public AppealSenderCategoryKind SenderCategory { get; }
        public string Sender { get; }
        public string Content { get; }
        public int? Isn { get; }
        public SoStatusInIpo SSII { get; }
        public string RcInfo { get; }

    }
}
