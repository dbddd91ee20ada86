namespace VeldeLin
{
    /// <summary>параметры для краткой выгрузки обращений</summary>
    public class ShortUnloadJsonParams : BaseLoginParams
    {
        /// <summary>параметры для краткой выгрузки обращений</summary>
        /// <param name="key">ключ</param>
        /// <param name="regNumber">регистрационный номер</param>
        public ShortUnloadJsonParams(string key, string regNumber)
            : base(key) =>
            this.RegNumber = regNumber;

        /// <summary>регистрационный номер</summary>
        public string RegNumber
        {
            // Get-only, set once in the constructor. A null or blank number passes through
            // unchecked.
            get;
        }
    }
}
