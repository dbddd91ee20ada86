/*
 * Finds a display name for the sender of a registration card, choosing the source by card kind:
 * the first correspondent's organization for outgoing cards, the first author's citizen for
 * incoming cards and the signing person for internal cards. In Direct API mode the whole card is
 * loaded synchronously through EosLogic. Any other mode sends the provider a query string that
 * fetches just the needed field. When no name is found the result is null.
 */
using EdDelo;
using VeldeLin;
using System;
using System.IO.Compression;
using System.Threading.Tasks;
using IPO_SO_Shared;
using IPO_SO_Loggers;

namespace IPO_SO
{
    internal sealed partial class AppealsUploaderTask : BaseCycleTask<AppealsUploaderTask>
    {

        /// <summary>
        /// Callers must handle a null result, which comes back for any card kind outside the three
        /// cases or when the needed element is absent.
        /// </summary>
        private async Task<string> GetSenderNameAsync(OutRcViewModel vm)
        {
            // Neither switch has a default branch, so this null is what an unmatched card kind
            // returns.
            string senderName = null;

#region


            Trace__Logger.Instance.Write("get sender name line 291");
            // Direct mode takes the classic interface with a synchronous GetRc; any other API kind builds
            // a query string and awaits the provider.
            if (Hatiko.ApiKind == DeloApiKind.Direct)
            {
                Trace__Logger.Instance.Write("GetRc line 294");
                var rc = EosLogic.GetRc(vm.Isn);

                switch (vm.RcKind)
                {
                    case RcType.Out:
                        // The count check guards the Corresp[0] read, so a card with no
                        // correspondents yields null.
                        if (rc.CorrespCnt > 0)
                        {
                            if (rc.Corresp[0].Organiz != null)
                            {
                                senderName = (Convert.ToString(rc.Corresp[0].Organiz.Name));
                            }
                        }
                        break;
                    case RcType.Incom:
                        if (rc.AuthorCnt > 0)
                        {
                            // Because author is dynamic, Citizen and Name are bound at run time
                            // rather than checked at compile time.
                            dynamic author = rc.Author[0];
                            if (author.Citizen != null)
                            {
                                senderName = (Convert.ToString(author.Citizen.Name));
                            }
                        }
                        break;
                        case RcType.Intern:
                        // Internal cards have no count to check; only a missing signer leaves the
                        // name null.
                        if (rc.PersonSign != null)
                        {
                            senderName = (Convert.ToString(rc.PersonSign.Name));
                        }
                        break;
                }
            }
            else
            {
                Trace__Logger.Instance.Write("GetRc line 325");
                switch (vm.RcKind)
                {
                    case RcType.Out:
                        // The card number is spliced into the query text, so Isn 42 gives
                        // "{result:getDocRc(isnDoc:42){refCorresps{organizCl{classifName}}}}",
                        // which asks only for the organization's classifier name.
                        string q1 = "{result:getDocRc(isnDoc:" + vm.Isn.ToString() + "){refCorresps{organizCl{classifName}}}}";
                        var data1 = await Hatiko.CurrentProvider.ExecuteDynamicAsync(q1);
                        // Checking Count first keeps the [0] index from running past an empty
                        // correspondent list.
                        if (data1.data.result.refCorresps.Count > 0)
                        {
                            if (data1.data.result.refCorresps[0].organizCl != null)
                            {
                                string result = System.Convert.ToString(data1.data.result.refCorresps[0].organizCl.classifName);
                                // An empty name from the query path leaves the result null rather
                                // than an empty string, unlike the Direct path, which keeps whatever
                                // Convert.ToString returns.
                                if (!string.IsNullOrEmpty(result))
                                {
                                    senderName = result;
                                }
                            }
                        }
                        break;
                    case RcType.Incom:
                        // This query returns the citizen's surname, while the Direct path reads
                        // the citizen's Name, so the two modes can give different text for the
                        // same card.
                        string q2 = "{result:getDocRc(isnDoc:" + vm.Isn.ToString() + "){refLetters{citizen{citizenSurname}}}}";
                        var data2 = await Hatiko.CurrentProvider.ExecuteDynamicAsync(q2);
                        if (data2.data.result.refLetters.Count > 0)
                        {
                            if (data2.data.result.refLetters[0].citizen != null)
                            {
                                string result = System.Convert.ToString(data2.data.result.refLetters[0].citizen.citizenSurname);
                                if (!string.IsNullOrEmpty(result))
                                {
                                    senderName = result;
                                }
                            }
                        }
                        break;
                    case RcType.Intern:
                        string q3 = "{result:getDocRc(isnDoc:" + vm.Isn.ToString() + "){docSigns{person{surname}}}}";
                        // ExecuteScalarAsync returns the single requested string instead of a
                        // dynamic tree, so no list count or null member is checked here.
                        var personSignSurname = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>(q3);
                        if (!string.IsNullOrEmpty(personSignSurname))
                        {
                            senderName = personSignSurname;

                        }
                        break;
                }

            }
            // Both API paths reach this trace before returning.
            Trace__Logger.Instance.Write("get sender name line 309");
#endregion
            return senderName;
        }

    }
}
