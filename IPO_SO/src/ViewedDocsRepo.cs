/*
 * Records and removes per-user marks that a document was viewed, keyed by document id and
 * DatabaseLogic.CurrentUserId. Each call opens and disposes its own context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IPO_SO_Persistent;
using IPO_SO_Shared;

namespace IPO_SO
{
    static class ViewedDocsRepo
    {
        //---------------------------------------------------------------------------------------------------------
        public static void Add(int docId)
        {
            using (var cx = DCC.Get())
            {
                var newV = cx.CreateInContext<DB_ViewedDoc>();
                newV.DocId = docId;
                newV.UserId = DatabaseLogic.CurrentUserId;
                // The view time is stored in the machine's local time.
                newV.ViewTs = DateTime.Now;

                cx.SaveChanges();
            }
        }
        //---------------------------------------------------------------------------------------------------------
        public static void Delete(int docId)
        {
            var uid = DatabaseLogic.CurrentUserId;

            using (var cx = DCC.Get())
            {
                // Only the first matching mark is removed. A document that was never marked leaves
                // the table untouched and nothing is saved.
                var viewed = cx.Table_ViewedDocs.FirstOrDefault(x => x.DocId == docId && x.UserId == uid);
                if (viewed != null)
                {
                    cx.Table_ViewedDocs.Remove(viewed);
                    cx.SaveChanges();
                }
            }
        }
        //---------------------------------------------------------------------------------------------------------
    }
}
