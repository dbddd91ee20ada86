/*
 * Keeps a stop flag for each organisation in Table_Semafors and reports it through the static
 * OnChanged event. CheckSema reads the flag for AppVariables.CurrentUserOrgId and raises the
 * event. The two Switch methods only write the flag and raise nothing, so listeners learn of a
 * change only the next time CheckSema runs. Without a positive organisation id, the Switch methods
 * neither read nor write.
 */
using System.Linq;
using System;
using System.Data.Entity;
using IPO_SO_Shared;


namespace IPO_SO_Persistent
{
    public static class SemaforRepo
    {
        /// <summary>
        /// Raised synchronously with a null sender, passing true when stopped. Being static, it
        /// keeps its subscribers reachable until they unsubscribe.
        /// </summary>
        public static event EventHandler<bool> OnChanged;

        public static void RaiseOnChanged(bool stopped)
        {
            OnChanged?.Invoke(null, stopped);
        }

        public static void CheckSema()
        {
            // An id of 0 or less means there is no organisation, and that is reported as not
            // stopped.
            if (0 >=AppVariables.CurrentUserOrgId)
            {
                RaiseOnChanged(false);
                return;
            }
            using (var db = DCC_UNSAFE.Get())
            {
                db.DisableProxiesAndLazyLoading();
                var cur = db.Table_Semafors.FirstOrDefault(x => x.OwnerOrg.Id == AppVariables.CurrentUserOrgId);
                if (cur == null)
                {
                    //нет записи - нет проблем
                    RaiseOnChanged(false);
                    return;
                }
                RaiseOnChanged(cur.Stopped);
            }
        }
        public static void SwitchTo_OK()
        {
            if (0 >=AppVariables.CurrentUserOrgId) return;
            using (var db = DCC_UNSAFE.Get())
            {
                var cur = db.Table_Semafors.FirstOrDefault(x => x.OwnerOrg.Id ==AppVariables.CurrentUserOrgId);
                // CreateInContext gives a new row the organisation, so the lookup finds it next time.
                if (cur == null) cur = db.CreateInContext<DB_Semafor>();
                cur.Stopped = false;
                db.SaveChanges();
            }
        }
        public static void SwitchTo_STOP()
        {
            // Both switches create the row on first use and return silently when there is no
            // organisation.
            if (0 >=AppVariables.CurrentUserOrgId) return;
            using (var db = DCC_UNSAFE.Get())
            {
                var cur = db.Table_Semafors.FirstOrDefault(x => x.OwnerOrg.Id ==AppVariables.CurrentUserOrgId);
                if (cur == null) cur = db.CreateInContext<DB_Semafor>();
                cur.Stopped = true;
                db.SaveChanges();
            }
        }
        
    }
}
