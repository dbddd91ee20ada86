namespace VeldeLin
{
    using IPO_SO_Shared;
    using Newtonsoft.Json;

    /// <summary>параметры для создания резолюции</summary>
    public sealed class CreateResolutionParams : BaseLoginParams
    {
        /// <summary>параметры для создания резолюции</summary>
        /// <param name="ss"></param>
        public CreateResolutionParams(MyOrgStoredSettings ss)
            : base(ss.SO_KEY)
        {
        }

        /// <summary>Резолюция</summary>
        [JsonProperty("resolution")]
        public Resolution_210 Resolution { get; set; }
    }
}
