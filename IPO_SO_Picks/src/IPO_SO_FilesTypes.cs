/*
 * Models license data serialized with Json.NET: a key/data pair, and a license body with an expiry
 * and a list of organizations, each with a user quota and a parent link. Properties marked
 * JsonIgnore are filled at runtime rather than read from the file. FillParents fills those
 * parent-derived fields, so it should run after Items is loaded.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IPO_SO_Picks
{
    public sealed class IpoSoLicenseFile
    {
        public string Key { get; set; }
        public string Data { get; set; }

    }

    public sealed class ExcellLicFile
    {
        public System.DateTime Expired { get; set; }
        public List<LicOrgInfo> Items { get; set; } = new List<LicOrgInfo>();

        [JsonIgnore]
        public int UsersCount
        {
            get
            {
                // Removed entries are skipped; e.g. counts 5, 3 and a removed 10 give 8.
                return Items.Where(x => !x.RemoveFlag).Sum(x => x.usersCount);                
            }
        }
        public int GetUsersCount(System.Guid clientId)
        {
            // An unknown or removed client yields 0.
            var org = Items.Where(x => !x.RemoveFlag).FirstOrDefault(x => x.clientId == clientId);

            if (org == null)
            {
                return 0;
            }

            // A self-parented entry is a root and returns its own quota.
            if (org.parentClientId == clientId)
            {
                return org.usersCount;
            }

            // A child returns its parent's quota rather than its own, or 0 if the parent is
            // missing or removed.
            var parentOrg = Items.Where(x => !x.RemoveFlag).FirstOrDefault(x => x.clientId == org.parentClientId);
            if (parentOrg == null)
            {
                return 0;
            }
            else
            {
                return parentOrg.usersCount;
            }
        }





        public void FillParents()
        {
            foreach (var li in Items)
            {
                // Removed entries are counted too, and a self-parented root counts itself, so a
                // root with one child gives 2 and is aggregate.
                li.IsAggreg = Items.Count(x => x.parentClientId == li.clientId) > 1;
                // The name stays null when no entry with that parent id exists.
                if (li.clientId != li.parentClientId) li.ParentOrgName = Items.FirstOrDefault(x => x.clientId == li.parentClientId)?.orgName;
            }

        }
    }



    public sealed class LicOrgInfo
    {
        public bool RemoveFlag { get; set; }
        public System.Guid clientId { get; set; }
        public int usersCount { get; set; }
        public System.Guid parentClientId { get; set; }
        public string orgName { get; set; }
        [JsonIgnore]
        public string ParentOrgName { get; set; }
        [JsonIgnore]
        public bool LockNoInLic { get; set; }
        [JsonIgnore]
        public bool LockUsrsBug { get; set; }

        [JsonIgnore]
        public int UsersCountInDb { get; set; }
        [JsonIgnore]
        public int ParentUserCount { get; set; }
        [JsonIgnore]
        public string Actov { get; set; }

        [JsonIgnore]
        public bool IsAggreg { get; set; }

        [JsonIgnore]
        public string Note { get; set; }


        public bool IsSameOrg()
        {
            return this.clientId == this.parentClientId;
        }


        public override string ToString()
        {
            return $"{orgName} [{clientId}]";
        }
    }
}
