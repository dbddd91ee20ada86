namespace VeldeLin
{
    using IPO_SO_Shared;

    /// <summary>Параметры обращения</summary>
    public sealed class UploadAppealParams : BaseLoginParams
    {
        /// <summary>Конструктор</summary>
        /// <param name="ss"></param>
        public UploadAppealParams(MyOrgStoredSettings ss)
                   : base(ss.SO_KEY) =>
            this.UploadAppealData = new UploadAppealData();

        /// <summary>Данные обращения</summary>
        public UploadAppealData UploadAppealData { get; set; }
    }
}
