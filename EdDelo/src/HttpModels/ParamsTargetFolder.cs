namespace EdDelo.HttpModels
{
    /// <summary>
    /// Что известно о файле при выборе папки для выгрузки.
    /// </summary>
    public class ParamsTargetFolder
    {
        public int fileIsn { get; set; }
    }
}
