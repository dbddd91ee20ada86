namespace VeldeLin
{
    /// <summary>Типы адресов (таблица VV_RE_ORG_ADDRESS_TYPES)</summary>
    public sealed class ReAddressTypes_ITEM : BaseSoDictionaryItem, ISoDictionaryItem
    {
        /// <summary>Краткое наименование (рус.) – текстовое, не обязательное, не более 64 символов</summary>
        public string nameShort
        {
            // Optional, up to 64 characters. Expect null when the file omits it.
            get;
            set;
        }

        /// <summary>Краткое наименование (бел.) – текстовое, не обязательное, не более 64 символов</summary>
        public string nameShortBel
        {
            // Optional like nameShort, so it may be null on its own.
            get;
            set;
        }
    }
}
