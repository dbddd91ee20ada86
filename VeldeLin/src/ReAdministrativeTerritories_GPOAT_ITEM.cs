namespace VeldeLin 
{
    using System;
    using Newtonsoft.Json;
    
    /// <summary>Типы адресов (таблица VV_RE_ORG_ADDRESS_TYPES)</summary>
    public sealed class ReAdministrativeTerritories_GPOAT_ITEM : ISoDictionaryItem
    {
        /// <summary>
        /// Код записи таблицы VV_RE_ORG_ADDRESS_TYPES - уникальный код записи справочника что -то типа id
        /// </summary>
        public System.Int64 id
        {
            // JsonConvert fills these members from the file object by matching names. File keys
            // with no matching member are dropped.
            get;
            set;
        }
    
        /// <summary>
        /// Наименование (рус.) – текстовое, обязательное, уникальное, не более 512 символов
        /// </summary>
        public System.String name
        {
            // Required and unique in the source table, up to 512 characters.
            get;
            set;
        }
    
        /// <summary>
        /// Наименование (бел.) – текстовое, обязательное, уникальное, не более 512 символов
        /// </summary>
        public System.String nameBel
        {
            // Same limits as name. It holds the Belarusian form.
            get;
            set;
        }
    
    }
}
