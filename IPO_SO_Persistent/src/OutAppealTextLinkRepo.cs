using IPO_SO_Loggers;
using IPO_SO_Shared;
using System;
using System.Linq;

namespace IPO_SO_Persistent
{
    public static class OutAppealTextLinkRepo
    {
        /// <summary>
        /// Upsert: updates the link for this record and text kind if there is one, otherwise
        /// creates it.
        /// </summary>
        public static void SetText(IpoContext db, int rcIsn, TextKind tk, int tid)
        {
            var r = db.Table_OutAppealsTextsLinks.FirstOrDefault(x => x.RcIsn == rcIsn && x.TextKind == tk);
            if (r == null)
            {
                r = db.CreateInContext<DB_OutAppealTextLink>();
            }
            r.RcIsn = rcIsn;
            r.TextKind = tk;
            r.TextKind_Id = tid;
            db.SaveChanges();

        }
        /// <summary>
        /// May return null when there is no link and no default template. On failure the error is
        /// logged and null is returned, as for a missing text.
        /// </summary>
        public static string GetText(int rcIsn, TextKind tk)
        {
            string answ;
            try
            {
                using (var db = DCC_UNSAFE.Get())
                {
                    var item = db.Table_OutAppealsTextsLinks.FirstOrDefault(x => x.RcIsn == rcIsn && x.TextKind == tk);
                    if (item == null)
                    {
                        // The default template is looked up for the current user's organisation or,
                        // failing that, the one stored with no organisation, shared by all.
                        var tmpl = db.Table_OutAppealsTexts.OrderByDescending(x => x.OrgId).FirstOrDefault(x => x.TextKind == tk && x.IsDefault && !x.IsDeleted && (x.OrgId == AppVariables.CurrentUserOrgId || x.OrgId == null));
                        if (tmpl != null)
                        {
                            // Saves the default as this record's link, so later calls keep the
                            // same text even if the default changes.
                            item = db.CreateInContext<DB_OutAppealTextLink>();
                            item.RcIsn = rcIsn;
                            item.TextKind = tk;
                            item.TextKind_Id = tmpl.Id;
                            db.SaveChanges();
                            // Line breaks stay in this first result but are taken out on later
                            // reads through the link.
                            answ = tmpl.Value;
                        }
                        else answ = null;
                    }
                    else 
                    {
                        answ = db.Table_OutAppealsTexts.FirstOrDefault(x => x.Id == item.TextKind_Id)?.Value?.Replace(Environment.NewLine, string.Empty);
                    }
                }
            }
            catch(Exception e)
            {
                var errmsg = "Выборка текстов: " + e.Message;
                Trace__Logger.Instance.Write(errmsg, nameof(GetText));
                answ = null;
                
            }
            return answ;
        }
    }
}
