/*
 * Keeps one status record per identification number, matched ignoring case, holding an SO status
 * and an IPO status. SetStatuses creates the record on first write and updates only the values
 * supplied. GetStatuses reads them back, falling back to the zero values of both enums when no
 * record exists. Each call opens and disposes its own context.
 */
using System;
using System.Linq;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using EdExtensions;

namespace IPO_SO
{
    /// <summary>
    /// Статусы из СЭД по идентификационному номеру.
    /// </summary>
    sealed class AppealsStatusesRepo
    {
        static public void Merge()
        {
            EdMessa.ShowInfo("Commented", "Информация");
        }

        static public void SetStatuses(string idn, SoStatusCode? ssc, SoStatusInIpo? ssii)
        {
            // With both arguments null there is nothing to change, so no context is opened and no
            // empty record is created.
            if (!ssc.HasValue && !ssii.HasValue) return;
            using (var db = DCC.Get())
            {
                var searchedStatus = db.Table_AppealsStatuses.FirstOrDefault(x => x.IdentificationNumber.Equals(idn, StringComparison.OrdinalIgnoreCase));
                if (searchedStatus == null)
                {
                    // A record is created only when none matches, so later calls update it instead
                    // of adding another.
                    searchedStatus = db.CreateInContext<DB_AppealStatus>();
                    searchedStatus.IdentificationNumber = idn;
                }
                // A null argument leaves the stored value unchanged, so one status can be set
                // without touching the other.
                if (ssc.HasValue) searchedStatus.StatusSO = ssc.Value;
                if (ssii.HasValue) searchedStatus.StatusIPO = ssii.Value;
                db.SaveChanges();
            }
        }

        static public void GetStatuses(string idn, out SoStatusCode ssc, out SoStatusInIpo ssii)
        {
            // Defaults are assigned first because out parameters must be set on every path,
            // including when no record is found.
            ssc = SoStatusCode._0_УСЛУГА_НЕ_ВЫПОЛНЯЛАСЬ;
            ssii = SoStatusInIpo._0_НЕ_РАССМ;

            using (var db = DCC.Get())
            {
                db.DisableProxiesAndLazyLoading();
                // Projecting only the two status columns avoids loading the whole entity.
                var searchedVal = db.Table_AppealsStatuses.Where(e => e.IdentificationNumber.Equals(idn, StringComparison.OrdinalIgnoreCase))
                    .Select(e => new
                    {
                        StatusSO = e.StatusSO,
                        StatusIPO = e.StatusIPO
                    }).FirstOrDefault();
                if (searchedVal != null)
                {
                    ssc = searchedVal.StatusSO;
                    ssii = searchedVal.StatusIPO;
                }
            }
        }
    }
}
