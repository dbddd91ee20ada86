namespace VeldeLin
{
    /// <summary>Форматы времени</summary>
    internal abstract class DatFormats
    {
        /// <summary>
        /// формат даты времени
        /// </summary>
        public const string dat_format = "yyyy-MM-dd HH:mm:ss";
    }
}
