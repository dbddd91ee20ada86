namespace VeldeLin
{
    /// <summary>Параметры</summary>
    public sealed class CreateResolutionResponse
    {
        /// <summary>Регистрационный номер резолюции</summary>
        public string regnum { get; set; }

        /// <summary>Сообщение с результатом создания резолюции</summary>
        public string message { get; set; }

        /// <summary>Код сообщения</summary>
        public int code { get; set; }
    }
}
