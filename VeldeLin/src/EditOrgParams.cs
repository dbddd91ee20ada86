namespace VeldeLin
{
    using System.Collections.Generic;
    using IPO_SO_Shared;

    /// <summary>Параметры редактирования обращения (132)</summary>
    public sealed class EditOrgParams : BaseLoginParams
    {
        /// <summary>Конструктор параметра редактирования обращения</summary>
        /// <param name="ss"></param>
        public EditOrgParams(MyOrgStoredSettings ss)
            : base(ss.SO_KEY)
        {
        }

        /// <summary>Регистрационный номер обращения</summary>
        public string regNumber
        {
            // Registration number of the appeal being edited. The members here have no
            // JsonProperty attributes, so with default serializer settings each name, in its exact
            // case, becomes the JSON key. Renaming a member changes the key that is sent.
            get;
            set;
        }

        /// <summary>коллективные обращения</summary>
        public List<SO_Out_CollectiveAppealUser> collectiveAppealUsers { get; set; }

        /// <summary>отправитель обращения - физ лицо</summary>
        public SO_Out_IndividualDetailsData individualDetails { get; set; }

        /// <summary>отправитель обращения - юр лицо</summary>
        public SO_Out_LegalEntityDetailsData legalEntityDetails { get; set; }

        /// <summary>Сведения об обращении</summary>
        public SO_Out_AppealData_EditOrg appealDetails { get; set; }

        /// <summary>файл приложенный к обращению </summary>
        public UploadFile file { get; set; }

        /// <summary>файлы приложенные к обращению </summary>
        public List<UploadFile> files { get; set; }

        /// <summary>Id территории из АТУ (СОАТО) - 17 знаков (<see href="https://sfaz.aisa.by/dictionaries/obj/ReAdministrativeTerritories">АТУ (СОАТО)</see>)</summary>
        public long? ReOrgAppealTerritoryId { get; set; }
    }
}
