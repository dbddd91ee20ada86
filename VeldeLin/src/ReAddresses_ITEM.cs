namespace VeldeLin
{
    /// <summary>Адреса (таблица VV_RE_ORG_ADDRESSES)</summary>
    public sealed class ReAddresses_ITEM : BaseSoDictionaryItem, ISoDictionaryItem
    {
        /// <summary>Код типа адреса (ссылка на VV_RE_ORG_ADDRESS_TYPES.Code) из этой таблицы будет браться название типа</summary>
        public ReAddressType_Link reAddressType { get; set; }

        /// <summary>Получить справочник, а из него запись с кодом записи reAddressType.code</summary>
        /// <returns>Тип адреса</returns>
        public ReAddressTypes_ITEM GetReAddressType()
        {
            // A missing link returns null without touching the address-type file.
            if (this.reAddressType == null)
            {
                return null;
            }
            else
            {
                // Returns null when the code is absent from the address-type file. Each such miss
                // rescans the file, because misses are not cached.
                return ReAddressTypes_SPR.Instance.FindByCodeUsingCache(this.reAddressType.code);
            }
        }

        /// <summary>Номер телефона</summary>
        public ReATerNumber reATerNumber { get; set; }
    }
}
