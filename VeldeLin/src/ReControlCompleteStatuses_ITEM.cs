namespace VeldeLin 
{
    using System;
    using Newtonsoft.Json;
    
    /// <summary>Итоги основаниий для продления срока обращения (таблица VV_RE_CONTROL_COMPLETE_STATUSES)</summary>
    public sealed class ReControlCompleteStatuses_ITEM : ISoDictionaryItem
    {
        /// <summary>
        /// Код записи таблицы VV_RE_CONTROL_COMPLETE_STATUSES - уникальный код записи справочника что -то типа id
        /// </summary>
        public System.Int64 id
        {
            // This item is read through ReControlCompleteStatuses_SPR, whose kind is
            // ControlCompleteStatuses_GACCS. Its file is therefore
            // ControlCompleteStatuses_GACCS.json, not a file named after this class.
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
            get;
            set;
        }
    
    }
}
