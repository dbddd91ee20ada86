namespace VeldeLin
{
    /// <summary>
    /// Элемент справочника СО, читаемый BaseSoDictionary из файла json.
    /// </summary>
    public interface ISoDictionaryItem
    {
    }
}
