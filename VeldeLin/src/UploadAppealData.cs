namespace VeldeLin
{
    using System.Collections.Generic;

    /// <summary>Параметры обращения</summary>
    public sealed class UploadAppealData
    {
        /// <summary>Сведения об отправителе - физ лице</summary>
        public SO_Out_IndividualDetailsData IndividualDetails { get; set; }

        /// <summary>Сведения об отправителе - юр лице</summary>
        public SO_Out_LegalEntityDetailsData LegalEntityDetails { get; set; }

        /// <summary>список обращений от коллективов</summary>
        public List<SO_Out_CollectiveAppealUser> CollectiveAppealUsers { get; set; }

        /// <summary>Сведения об обращении</summary>
        public SO_Out_AppealData_UnloadAppeal AppealDetails { get; set; }

        /// <summary>Файл приложеный к обращению, 1 файл</summary>
        public UploadFile File { get; set; }

        /// <summary>Файлы приложеные к обращению, много файлов</summary>
        public List<UploadFile> Files { get; set; }
    }
}
