/*
 * Declares further dictionary entry types, five of which add nothing to BaseSoDictionaryItem. The
 * sub-organization entry carries its own parent organization record, and the theme entry nests a
 * list of sub-themes.
 */
using System.Collections.Generic;

namespace VeldeLin
{
    public sealed class ReParentOrg
    {
        public string unp { get; set; }

        public string FullName { get; set; }

        public string FullNameBel { get; set; }
    }

    public sealed class ReReasonTypes_ITEM : BaseSoDictionaryItem, ISoDictionaryItem
    {
    }

    public sealed class ReRegions_ITEM : BaseSoDictionaryItem, ISoDictionaryItem
    {
    }

    public sealed class ReRequestsStatus_ITEM : BaseSoDictionaryItem, ISoDictionaryItem
    {
    }

    public sealed class ReResponsibilityTypes_ITEM : BaseSoDictionaryItem, ISoDictionaryItem
    {
    }

    public sealed class ReSocialGroupTypes_ITEM : BaseSoDictionaryItem, ISoDictionaryItem
    {
    }

    /// <summary>
    /// Implements ISoDictionaryItem without the base class, so it has only the three properties
    /// below.
    /// </summary>
    public sealed class ReSubOrgs_ITEM : ISoDictionaryItem
    {
        public ReParentOrg ParentOrg { get; set; }

        public string SubOrgFullName { get; set; }

        public string SubOrgFullNameBel { get; set; }
    }

    /// <summary>
    /// Derives from BaseSoDictionaryItem without implementing ISoDictionaryItem, and serves here as
    /// the element type of reSubthemesOgul.
    /// </summary>
    public sealed class ReSubThemeOgul : BaseSoDictionaryItem
    {
        public string themeOgulCode { get; set; }
    }

    public sealed class ReThemesOgul_ITEM : BaseSoDictionaryItem, ISoDictionaryItem
    {
        public List<ReSubThemeOgul> reSubthemesOgul { get; set; }
    }
}
