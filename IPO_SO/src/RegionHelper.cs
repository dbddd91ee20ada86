using System.Data;
using System.Threading.Tasks;
using EdDelo;
using VeldeLin;

namespace IPO_SO
{
    internal static class RegionHelper
    {
        /// <summary>
        /// Получить регион по коду ОКАТО из сэд
        /// </summary>
        public static async Task<DpRegion> GetRegionBySoatoAsync(SO_Address sa)
        {
            if (sa == null)
                return null;

            var soato = sa.AdministrativeTerritoryCode ?? sa.CountryCode?.ToString();

            if (string.IsNullOrEmpty(soato))
                return null;

            if (Hatiko.ApiKind == DeloApiKind.Direct)
            {
                var query = "select isn_node, due, classif_name, cod_okato from region_cl where cod_okato like '%" + soato?.Trim().Replace("'", "''") + "%'";

                DataTable dt = await  Hatiko.CurrentProvider.ExecuteDynamicAsync(query);
                
                if (dt.Rows.Count == 0)
                {
                    var admTerr = ReAdministrativeTerritories_SPR.Instance.FindBy_SOATO(soato);
                    Notificator.ShowNotify(NotificationType.Warning, "Не удалось найти в СЭД регион " + admTerr?.name);
                    return null;
                }

                var r = dt.Rows[0];
                return new DpRegion(r["isn_node"], r["due"], r["classif_name"], r["cod_okato"]);
            }

            // для graphQl
            var soatoEscaped = soato.Replace("\\", "\\\\").Replace("\"", "\\\"");
            var res = await Hatiko.CurrentProvider.ExecuteDynamicAsync( $"{{regionClsPg(first:1,filter:{{codOkato:{{contains:{{value:\"{soatoEscaped}\"}}}}}}){{items{{isnNode,due,classifName,codOkato}}}}}}");
            if (res.data.regionClsPg.items.Count == 0)
            {
                var admTerr = ReAdministrativeTerritories_SPR.Instance.FindBy_SOATO(soato);
                Notificator.ShowNotify(NotificationType.Warning, "Не удалось найти в СЭД регион " + admTerr?.name);
                return null;
            }

            var item = res.data.regionClsPg.items[0];
            return new DpRegion(item.isnNode, item.due, item.classifName, item.codOkato);
        }
    }
}
