namespace VeldeLin
{
    using IPO_SO_Shared;

    /// <summary>параметры для обращения к коллективам, которые ранее прислали обращение</summary>
    public sealed class CreateComradeParams : BaseLoginParams
    {
        /// <summary>параметры для обращения к коллективам, которые ранее прислали обращение </summary>
        /// <param name="ss"></param>
        public CreateComradeParams(MyOrgStoredSettings ss)
            : base(ss.SO_KEY)
        {
        }

        /// <summary>Имя</summary>
        public string FirstName { get; set; }

        /// <summary>Фамилия</summary>
        public string LastName { get; set; }

        /// <summary>Отчество</summary>
        public string MiddleName { get; set; }

        /// <summary>Должность</summary>
        public string Position { get; set; }
    }
}
