/*
 * Gives each request body its authentication fields at construction: a UTC timestamp, the client
 * id from SoCore and a signature over both.
 */
using IPO_SO_Shared;
using Newtonsoft.Json;

namespace VeldeLin
{
    public class BaseLoginParams : IParams
    {
        internal BaseLoginParams(string key)
        {
            Auth_TimeStamp = ParamGenerator.GetUtcNowStr();
            Auth_ClientId = SoCore.ClientID;
            // The signature matches only this timestamp and client id, so replacing either later
            // needs a new signature.
            Auth_Signature = ParamGenerator.CreateSignature(key, Auth_TimeStamp, SoCore.ClientID);
        }

        [JsonProperty("timestamp")]
        public string Auth_TimeStamp { get; set; }

        [JsonProperty("clientId")]
        public string Auth_ClientId { get; set; }

        [JsonProperty("signature")]
        public string Auth_Signature { get; set; }
    }
}
