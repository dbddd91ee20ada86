/*
 * Wraps server changes as calls to the provider's CallAsync. Each method passes an anonymous
 * object whose property names become the mutation's input fields. Renaming a parameter therefore
 * renames the field that is sent. Results are read from the returned messageData object. Isn turns
 * a missing identifier into an EosException, so a call that should create something never silently
 * returns 0.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading.Tasks;

namespace EdDelo
{
    /// <summary>
    /// Изменения в СЭД: хранимые процедуры (Direct) или одноимённые мутации (Graf).
    /// </summary>
    public class StoredProcedures
    {
        readonly BaseProvider _p;
        internal StoredProcedures(BaseProvider p) { _p = p; }

        /// <summary>
        /// For messageData {"isnDoc":123} and name "isnDoc" this returns 123. A missing or null
        /// field throws EosException with code 0 and the field name in its message.
        /// </summary>
        static int Isn(JObject r, string name) => r.Value<int?>(name) ?? throw new EosException(0, "СЭД не вернула " + name);

        /// <summary>
        /// Sends about forty arguments under their own names, unset optional ones included. It
        /// returns the new card's isnDoc.
        /// </summary>
        public async Task<int> CreateDocRcInEapiAsync(string cardDue, string dgDCode, int? orderNum, string freeNum, DateTime docDate, int securlevel, string consists,
            int? refIsnSed = null, DateTime? aDueDate = null, DateTime? aAnsDate = null, string aNum = null, string aContent = null, string aNote = null,
            string aWhos = null, int? aIsnDelivKind = null, string aIsnCoresp = null, int? aPages = null, string aTaken = null, DateTime? aTakenDate = null,
            string aCorrespSign = null, int? aIsnCitizen = null, int aIsCollective = 0, int aIsAnonim = 0, string aPIndex = null, string aAdress = null,
            int? aNomenclature = null, int? aQnExecControl = null, int? aQnTasskindApprove = null, int? aQnTasskindExec = null, int? aQnTasskindControl = null,
            int? aQnTasskindCommon = null, int? aIsnPriority = null, string aEsignSign = null, string aSig = null, int? aDocyearNum = null,
            string aRegnumByCorresp = null, DateTime? aRegdateByCorresp = null, int? aIsnLang = null, int? aIsDispatch = null, int? aIsResponse = null)
            => Isn(await _p.CallAsync("createDocRc", new
            {
                cardDue, dgDCode, orderNum, freeNum, docDate, securlevel, consists, refIsnSed, aDueDate, aAnsDate, aNum, aContent, aNote, aWhos,
                aIsnDelivKind, aIsnCoresp, aPages, aTaken, aTakenDate, aCorrespSign, aIsnCitizen, aIsCollective, aIsAnonim, aPIndex, aAdress,
                aNomenclature, aQnExecControl, aQnTasskindApprove, aQnTasskindExec, aQnTasskindControl, aQnTasskindCommon, aIsnPriority,
                aEsignSign, aSig, aDocyearNum, aRegnumByCorresp, aRegdateByCorresp, aIsnLang, aIsDispatch, aIsResponse
            }), "isnDoc");

        /// <summary>
        /// Uses the same createDocRc mutation with different fields. dgDCode is taken from
        /// docGroup.DCode, so a null docGroup throws before any request. aIsnNomenclature goes out
        /// as aNomenclature, and the two bool flags are sent as aIsAnonim and aIsCollective with
        /// values 1 or 0.
        /// </summary>
        public async Task<int> CreateDocRcInGrafAsync(EdDocGroupModel docGroup, int cardIsn, DateTime docDate, int securlevel, string consists,
            int? refIsnSed = null, string aContent = null, string aNote = null, string[] aWhos = null, int aIsnCitizen = 0, string aIsnCoresp = null,
            int? aPries = null, DateTime? aTakenDate = null, string aCorrespSign = null, int aIsnDelivKind = 0, int? aIsnNomenclature = null,
            bool isEdoc = false, bool IsAnonim = false, bool IsCollective = false)
            => Isn(await _p.CallAsync("createDocRc", new
            {
                dgDCode = docGroup.DCode, cardIsn, docDate, securlevel, consists, refIsnSed, aContent, aNote, aWhos, aIsnCitizen, aIsnCoresp, aPries,
                aTakenDate, aCorrespSign, aIsnDelivKind, aNomenclature = aIsnNomenclature, isEdoc, aIsAnonim = IsAnonim ? 1 : 0, aIsCollective = IsCollective ? 1 : 0
            }), "isnDoc");

        public async Task<ReservedNum> ReserveNumAsync(string dgDCode, string cardDue)
        {
            // Neither orderNum nor freeNum is checked, so a missing value becomes null instead of
            // an exception.
            var r = await _p.CallAsync("reserveNum", new { dgDCode, cardDue });
            return new ReservedNum(r.Value<int?>("orderNum"), r.Value<string>("freeNum"));
        }

        public Task ReturnNum(string dgDCode, int? orderNum) => _p.CallAsync("returnNum", new { dgDCode, orderNum });

        public Task AddRefLinkAsync(int isnFrom, int isnTo, int isnLink) => _p.CallAsync("addRefLink", new { isnFrom, isnTo, isnLink });

        public Task AddCoverDocAsync(int rcIsn, string dueOrganiz, string outNum, DateTime outDate, int isnCitizen, string signer, string annotat, string note)
            => _p.CallAsync("addCoverDoc", new { rcIsn, dueOrganiz, outNum, outDate, isnCitizen, signer, annotat, note });

        /// <summary>
        /// The whole file is read into memory before the call. A missing path throws from
        /// File.ReadAllBytes, so no request is made. It returns the new isnRefFile.
        /// </summary>
        public async Task<int> UploadFileAsync(int rcIsn, string path, string fileName)
            => Isn(await _p.CallAsync("addRefFile", new { rcIsn, fileName, contents = File.ReadAllBytes(path) }), "isnRefFile");

        public Task UploadSigAsync(int fileIsn, string signBase64, int signKindIsn, string signer, DateTime? signDate)
            => _p.CallAsync("addFileSign", new { fileIsn, signBase64, signKindIsn, signer, signDate });

        public async Task<Tuple<int, string>> SaveOrganizWebAsync(string act, int isn, string due, string parentDue, string classifName, string fullname,
            string city, string zipcode, string address, string note, string inn, string okpo, string eMail)
        {
            var r = await _p.CallAsync("saveOrganiz", new { act, isn, due, parentDue, classifName, fullname, city, zipcode, address, note, inn, okpo, eMail });
            // isnNode is required. due is read as it comes and may be null.
            return Tuple.Create(Isn(r, "isnNode"), r.Value<string>("due"));
        }

        public async Task<int> SaveCitizenWebAsync(string act, int isn, string citizenSurname, string zipcode, string citizenCity, string citizenAddr,
            string dueRegion, string isnAddrCategory, string dueStatus, string eMail, string phone, string note, string inn,
            string snils = null, int? sex = null, string series = null, string nPasport = null, string given = null)
            => Isn(await _p.CallAsync("saveCitizen", new
            {
                act, isn, citizenSurname, zipcode, citizenCity, citizenAddr, dueRegion, isnAddrCategory, dueStatus, eMail, phone, note, inn,
                snils, sex, series, nPasport, given
            }), "isnCitizen");

        public Task EditArAsync(int isnDoc, string apiName, string value, DataTypeKind kind, bool isPrj)
            => _p.CallAsync("editAr", new { isnDoc, apiName, value, kind = kind.ToString(), isPrj });

        public Task UpdateRefSendAsync(int isnRefDoc, int isnRefSend, int? isnContact, DateTime sendDate, string sendPerson, int? isnDelivery,
            string note, string regNum, DateTime? answerDate, int flags)
            => _p.CallAsync("updateRefSend", new { isnRefDoc, isnRefSend, isnContact, sendDate, sendPerson, isnDelivery, note, regNum, answerDate, flags });

        public Task AddSentAsync(int refDocIsn, string regNumPlusClassif, int isnOrgstructKind, int classifKind, string dueOrganiz, string isnDelivery)
            => _p.CallAsync("addRefSend", new { refDocIsn, regNumPlusClassif, isnOrgstructKind, classifKind, dueOrganiz, isnDelivery });
    }
}
