namespace EdDelo
{
    /// <summary>
    /// Подпись (ЭЦП) файла РК.
    /// </summary>
    public class RkFileSign
    {
        public int Isn { get; set; }
        /// <summary>
        /// Подпись PKCS#7 в base64.
        /// </summary>
        public string Content { get; set; }
        public int SignKindIsn { get; set; }
        public string FullSignerStr { get; set; }
        /// <summary>
        /// Отмечена к отправке в СО.
        /// </summary>
        public bool SO_ReadyToSend { get; set; }
    }
}
