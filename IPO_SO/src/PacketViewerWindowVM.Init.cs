/*
 * Loads a packet into the view model. Both InitAsync overloads record whether the object is
 * incoming or outgoing, set the export label Details and the window Title from the identification
 * number, and keep the appeal's file ids. InitInternalAsync then reads the request row by user
 * request id and the response row linked to it through ServiceTag. The raw texts go to
 * sourceRequestFull and sourceResponseFull for export; the indented ones go to RequestContent and
 * ResponseContent for display.
 */
using IPO_SO_Persistent;
using IPO_SO_Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace IPO_SO
{
    internal sealed partial class PacketViewerWindowVM : BaseSoViewModel
    {
        #region Public & P (Init)

        public async Task InitAsync(InAppealVM apl)
        {
            _objKind = ObjKind.InAppeal;
            // The Вх_ or Исх_ prefix of Details tells incoming and outgoing exports apart in the
            // folder name DoExport builds.
            Details = "Вх_" + apl.IdentificationNumber;
            Title = "Пакет " + apl.IdentificationNumber;
            _filesIds = apl.Files.Select(x => x.Id).ToArray();
            await InitInternalAsync(apl.UserRequestId);
        }
        public async Task InitAsync(OutAppealVM apl)
        {
            _objKind = ObjKind.OutAppeal;
            Details = "Исх_" + apl.IdentificationNumber;
            Title = "Пакет " + apl.IdentificationNumber;
            _filesIds = apl.Files.Select(x => x.Id).ToArray();
            await InitInternalAsync(apl.UserRequestId);
        }

        async Task InitInternalAsync(int urid)
        {
            using (IpoContext db = DCC.Get())
            {
                var requestUR = await db.Table_User_Requests
                    .Include(nameof(DB_UserRequest.REQUEST_DATA))
                    /* ------------------------------ */
                    .FirstOrDefaultAsync(x =>
                        x.Id == urid);
                // If no row has this id, every property stays unset and the window shows nothing.
                if (requestUR != null)
                {
                    RequestUrl = requestUR.RequestUrl;
                    sourceRequestFull = Encoding.UTF8.GetString(requestUR.REQUEST_DATA.DATA);
                    string requestJsonStr = GetUrDataWithoutFilesContent(requestUR.REQUEST_DATA.DATA);
                    RequestContent = requestJsonStr;
                    // Root is not assigned here; only a change notification for it is raised.
                    OnPropertyChanged(nameof(Root));
                    // The response is the first row whose ParentTag equals the request's
                    // ServiceTag; if there is none, ResponseCode and ResponseContent stay unset.
                    var responseUR = await db.Table_User_Requests
                        .Include(nameof(DB_UserRequest.REQUEST_DATA))
                        /* ------------------------------ */
                        .FirstOrDefaultAsync(x =>
                            x.ParentTag == requestUR.ServiceTag);
                    if (responseUR != null)
                    {
                        ResponseCode = responseUR.ResponseCode;
                        sourceResponseFull = Encoding.UTF8.GetString(responseUR.REQUEST_DATA.DATA);
                        /* --------------------- */
                        try
                        {
                            /* Перевести в человекочитаемый вид */
                            var jt = JsonConvert.DeserializeObject(sourceResponseFull);
                            var formatted = JsonConvert.SerializeObject(jt, Formatting.Indented);
                            ResponseContent = formatted;
                        }
                        catch
                        {
                            // A response that cannot be parsed as JSON is shown as raw text.
                            ResponseContent = sourceResponseFull;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Данные запроса в виде отформатированного JSON
        /// </summary>
        public static string GetUrDataWithoutFilesContent(byte[] urData)
        {
            // An empty array returns an empty string; otherwise the whole UTF-8 text is
            // re-indented, and text that is not JSON makes JToken.Parse throw.
            if (urData.Length == 0) return string.Empty;
            string json = Encoding.UTF8.GetString(urData);
            return JToken.Parse(json).ToString(Formatting.Indented);
        }

        #endregion
    }
}
