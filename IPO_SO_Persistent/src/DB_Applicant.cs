using IPO_SO_Shared;
using System.ComponentModel.DataAnnotations.Schema;

namespace IPO_SO_Persistent
{
    /// <summary>
    /// Each row belongs to one appeal through InAppeal; OrderNo keeps applicants in order when an
    /// appeal has more than one.
    /// </summary>
    [Table("APPLICANTS")]
    public class DB_Applicant: TrackedPersistent
    {
        //Ф.И.О. или полное наименование юридического лица
        public string NAME { get; set; }
        
        //Номер телефона
        public string PHONE { get; set; }
        
        //Адрес электронной почты
        public string EMAIL { get; set; }

        //Признак того, что обращение подает сам заявитель (стуктура персоны и структура заявителя совпадают)
        public VeldeLin.IndividualStatusKind? IND_STATUS { get; set; }

        //Идентификационный номер(серия и номер паспорта)
        public string ID_NUMBER { get; set; }

        //Категория
        public int? SOC_CATEGORY { get; set; }

        //Признак того, что писать наименование заявителя
        public bool IS_SENDER_NAME { get; set; }

        //Код страны
        public int? COUNTRY_CODE { get; set; }
        
        //Код региона
        public string TER_CODE { get; set; }

        public int? STREET_CODE { get; set; }

        //Дом
        public string HOUSE { get; set; }

        //Квартира
        public string OFFICE { get; set; }

        //Почтовый индекс
        public string INDEX { get; set; }

        //Подпись
        public string NOTICE { get; set; }

        //УНП заявителя, если заявитель/представитель юр.лицо
        public string UNP { get; set; }

        //фио от которого принято обращение
        public string SignAppealPerson { get; set; }

        public DB_InAppeal InAppeal { get; set; }

        //для выгрузки
        public int OrderNo { get; set; }
    }
}
