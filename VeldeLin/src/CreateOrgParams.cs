/*
 * Builds the signed request that creates an appeal in an organization from prepared appeal,
 * legal-entity, individual and collective-user data plus attached files. CreateOrgResponse
 * receives the reply's registration number, message and code.
 */
using System.Collections.Generic;

namespace VeldeLin
{
    public sealed class CreateOrgParams : BaseLoginParams
    {
        public CreateOrgParams(string key, SO_Out_AppealData_CreateOrg ad, SO_Out_LegalEntityDetailsData led,
            SO_Out_IndividualDetailsData idd, List<SO_Out_CollectiveAppealUser> cd, SO_Out_File[] ofs)
            : base(key)
        {
            AppealDetails = ad;
            legalEntityDetails = led;
            IndividualDetails = idd;
            collectiveAppealUsers = cd;
            // Expects a non-null array. Exactly one file goes to file, while zero or several go to
            // files, and the other property stays null.
            if (ofs.Length == 1)
                file = ofs[0];
            else
                files = ofs;
        }

        public SO_Out_AppealData_CreateOrg AppealDetails { get; }

        public SO_Out_LegalEntityDetailsData legalEntityDetails { get; }

        public SO_Out_IndividualDetailsData IndividualDetails { get; }

        public List<SO_Out_CollectiveAppealUser> collectiveAppealUsers { get; }

        public SO_Out_File file { get; }

        public SO_Out_File[] files { get; }
    }

    public sealed class CreateOrgResponse
    {
        public string regnum { get; set; }

        public string message { get; set; }

        public int code { get; set; }
    }
}
