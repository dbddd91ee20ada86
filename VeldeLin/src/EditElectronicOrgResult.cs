namespace VeldeLin
{
    /// <summary>Параметры редактирования электронного обращения (132)</summary>
    public sealed class EditElectronicOrgResult
    {
        /// <summary>Регистрационный номер</summary>
        public string regnum { get; set; }

        /// <summary>Сообщение с результатом редактирования обращения </summary>
        public string message { get; set; }

        /// <summary>Код совершенного действия 0 - ОК, 1 - номер обращения или ссылка на ранее созданный обращения (reReasonValue.appealNum) не найдены </summary>
        public int code { get; set; }
    }
}
