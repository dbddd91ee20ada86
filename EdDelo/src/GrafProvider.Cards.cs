using EdExtensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace EdDelo
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        public async Task ViewPrjAsync(int isn)
        {
            Process.Start($"{CoreHost.BaseUrl}/Project/#rc_id={isn}");
            await Task.Delay(10);
        }

        public bool IsDeloInstalled() => true;

        public string GetRcArValue(int rcIsn, string arName)
        {
            string result = string.Empty;
            Task.Run(async () =>
            {
                result = await GetRcArValueAsync(rcIsn, arName);
            }).Wait();
            return result;
        }

        public async Task<string> GetRcArValueAsync(int rcIsn, string arName) => await ExecuteScalarAsync<string>(
                        "{getDocRc(isnDoc: " + rcIsn + "){" +
                            "arRcValue{" + arName + "}" +
                            "}}"
                        );

        public async Task<bool> IsForwardGroupSelectedForDocGroupAsync(int dgIsn)
        {
            var query =
                            $"{{docDefaultValuesPg(first:2000,filter:{{" +
                            $"and:[{{isnDocgroup:{{equal:{{value:{dgIsn}}}}}}}{{defaultId:{{equal:{{value:\"ISN_CARD_REG_FORWARD_W\"}}}}}}]" +
                            "}){items{value}}}";
            return await ExecuteScalarAsync<string>(query) == "1";
        }
        public async Task GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync()
        {
            ExternalLogger.Write("GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync ...", nameof(GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync));
            var query = "{getCurrentUserCl{" +
                "userCardsPg(first:1,filter:{homeCard:{equal:{value:1}}}){" +
                "items{userCabinetsPg(first:1,filter:{homeCabinet:{equal:{value:1}}}){items{isnCabinet}}}" +
                "}" +
                "}}";
            IsnOfMainCabinetOfMainCardOfCurrentUser = await ExecuteScalarAsync<int>(query);
            ExternalLogger.Write("GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync ok", nameof(GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync));
        }

    }

}
