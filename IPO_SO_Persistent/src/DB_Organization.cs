/*
 * Maps an organisation row to IPO_SO_ORGANIZATIONS with its service client ids, lock flags, token,
 * document-registration codes and behaviour switches, together with its list of users. The repo
 * class counts users not marked deleted. One method totals them across the organisations whose
 * ParentClientId matches a given id. The other returns a count for each organisation, keyed by
 * SoClientId. Each repo method opens its own context from DCC_UNSAFE and disposes it before
 * returning.
 */
using IPO_SO_Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;

namespace IPO_SO_Persistent
{
    [Table("IPO_SO_ORGANIZATIONS")]
    public class DB_Organization: TrackedPersistent
    {
        public string OrgName { get; set; }
        /// <summary>
        /// SoClientId is the key of the per-organisation counts below. ParentClientId is what the
        /// parent total filters on.
        /// </summary>
        public Guid SoClientId { get; set; }
        public Guid ParentClientId { get; set; }
        public bool LockFlag { get; set; }
        public bool LockFlagUser { get; set; }
        public string SoToken { get; set; }

        //данные для регистрации документов
        public string SO_IND_DOC_CAT_DCODE_SUBMIT { get; set; }
        public string SO_IND_DOC_CAT_NAME_SUBMIT { get; set; }
        public string SO_IND_DOC_GROUP_DCODE_SUBMIT { get; set; }
        public string SO_IND_DOC_GROUP_NAME_SUBMIT { get; set; }

        /// <summary>
        /// Same category and group code/name pairs as the submit block, for withdrawal. The two
        /// LEGAL blocks below mirror both sets for legal entities.
        /// </summary>
        public string SO_IND_DOC_CAT_DCODE_WITHDRAW { get; set; }
        public string SO_IND_DOC_CAT_NAME_WITHDRAW { get; set; }
        public string SO_IND_DOC_GROUP_DCODE_WITHDRAW { get; set; }
        public string SO_IND_DOC_GROUP_NAME_WITHDRAW { get; set; }

        public string SO_LEGAL_DOC_CAT_DCODE_SUBMIT { get; set; }
        public string SO_LEGAL_DOC_CAT_NAME_SUBMIT { get; set; }
        public string SO_LEGAL_DOC_GROUP_DCODE_SUBMIT { get; set; }
        public string SO_LEGAL_DOC_GROUP_NAME_SUBMIT { get; set; }

        public string SO_LEGAL_DOC_CAT_DCODE_WITHDRAW { get; set; }
        public string SO_LEGAL_DOC_CAT_NAME_WITHDRAW { get; set; }
        public string SO_LEGAL_DOC_GROUP_DCODE_WITHDRAW { get; set; }
        public string SO_LEGAL_DOC_GROUP_NAME_WITHDRAW { get; set; }

        //Информация об органе
        public string CurrentOrgName { get; set; }
        public string CurrentOrgUnp { get; set; }
        public int? DELIVERY_KIND_ISN { get; set; }
        public string DELIVERY_KIND_NAME { get; set; }
        public string SO_ADDR_DUE { get; set; }
        public string SO_ADDR_NAME { get; set; }


        public int? LINK_FOR_OTOZ_ISN { get; set; }
        public string LINK_FOR_OTOZ_NAME { get; set; }

        public int ZoLastDays { get; set; }
        public int? LINK_FOR_ZO_ISN { get; set; }
        public string LINK_FOR_ZO_NAME { get; set; }

        public int? LINK_FOR_FORWARD_ISN { get; set; }
        public string LINK_FOR_FORWARD_NAME { get; set; }

        /// <summary>
        /// These initialisers apply to objects created in code. Rows loaded from the database get
        /// their stored values, which are set after construction.
        /// </summary>
        public int CheckNewAppealsPauseSec { get; set; } = 180;

        public bool AppealsAutoRegFlag { get; set; } = false;
        public string NewOrgVertexDCode { get; set; } = "0.";
        public string NewOrgVertexName { get; set; } = "Корень";

        public string NotificationTextForApplicant { get; set; }
        public string TextForTransmittalLetter { get; set; }

        public bool ALLOW_AUTO_SEND_FROM_SED { get; set; } = false;

        public int AUTO_SEND_FROM_SED_INTERVAL { get; set; } = 30;

        public string ExecDateChangeReason { get; set; }

        public bool USE_SED_SORT_FOR_DOCGROUP { get; set; } = false;

        public bool UnloadAppealWithQuery { get; set; } = false;

        public bool AddNameBeforeOrgName { get; set; } = false;

        public bool AddAnonimComradeToSed { get; set; } = false;

        public string AnonimComradeFio { get; set; }

        public bool KeepAnonimFlagToRc { get; set; } = true;

        public bool DeleteFilesAfterReg { get; set; } = true;
        public bool DoAutoCompleteAfterRegistration { get; set; } = true;

        public bool GetAppealAsPdf { get; set; } = false;

        public bool SelectMainCard { get; set; } = false;

        #region users

        /// <summary>
        /// Both repo methods fill this collection, by Include or by projection, before counting it.
        /// </summary>
        public List<DB_IpoUser> Users { get; set; }

        #endregion

        /// <summary>
        /// Returns OrgName, which is null for a row stored without a name.
        /// </summary>
        public override string ToString()
        {
            return OrgName;
        }
    }



    public sealed class DB_Organization_Repo
    {
        /// <summary>
        /// Counts users not marked deleted across every organisation whose ParentClientId equals
        /// clientId. The organisation whose own SoClientId is clientId counts only if its
        /// ParentClientId also equals it. With no matching organisations the result stays 0.
        /// </summary>
        public static int GetActiveUsersWithParentsCount(Guid clientId)
        {
            int cnt = 0;
            using (var db = DCC_UNSAFE.Get())
            {
                db.DisableProxiesAndLazyLoading();
                // Include loads each organisation's Users in the same query, so the counting below
                // runs on collections already in memory with proxies and lazy loading off.
                var arr = db.DB_Organizations.Include("Users").Where(x => x.ParentClientId == clientId).ToArray();
                if (arr.Length > 0) cnt = arr.Sum(x => x.Users.Count(p => !p.IsDeleted));
            }
            return cnt;
        }
        /// <summary>
        /// действующие Users всех организаций
        /// </summary>
        /// <returns></returns>
        public static Dictionary<Guid, int> GetActiveUsersCountPerOrg()
        {
            Dictionary<Guid, int> dc = new Dictionary<Guid, int>();
            using (var db = DCC_UNSAFE.Get())
            {
                // Selecting Users in the projection loads each organisation's collection. Every
                // organisation appears in the result, so one with no active users maps to 0.
                var arr = db.
                    DB_Organizations.Include("Users")
                    .Select(e => new { e.SoClientId, e.Users })
                    .ToArray();
                foreach (var x in arr)
                {
                    var cnt = x.Users.Count(p => !p.IsDeleted);
                    // Dictionary.Add throws ArgumentException if two organisations share a
                    // SoClientId. The exception then leaves the method once the using block has
                    // disposed the context.
                    dc.Add(x.SoClientId, cnt);
                }
            }
            return dc;
        }
    }
}
