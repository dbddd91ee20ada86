namespace EdDelo
{
    /// <summary>
    /// Режим доступа к СЭД: Graf - GraphQL и файловые адреса HTTP, Direct - SQL к БД СЭД.
    /// </summary>
    public enum DeloApiKind { Graf, Direct }

    /// <summary>
    /// Приложение, от имени которого работает провайдер.
    /// </summary>
    public enum AppTag { СПОДД }

    /// <summary>
    /// Как называть файлы в диалоге регистрации.
    /// </summary>
    public enum FilenameKind { Name, Id }

    /// <summary>
    /// Вид РК (kind_doc). Вызывающие называют одни и те же виды по-разному: имена-синонимы равны основным.
    /// </summary>
    public enum RcType
    {
        Входящие = 1,
        Письма_граждан = 2,
        Исходящие = 3,
        Входящий = Входящие, Out = Входящие, доки_под_запись = Входящие, InRc = Входящие, ВнПисьмо = Входящие, ВнСправка = Входящие,
        Письмо = Письма_граждан, Incom = Письма_граждан, письма = Письма_граждан, InCollective = Письма_граждан, Заявление = Письма_граждан,
        Исходящий = Исходящие, Intern = Исходящие, OutFile = Исходящие,
    }

    public enum SearchCondition { Unp, NameOrAcr, полное_название }

    public enum VocabularyKind { Category }

    public enum ItemTypeKind { Group, BaseGroupOnly }

    public enum SelectKind { All, BaseOrgAndGroup }

    public enum DataTypeKind { String }

    public enum LinkCategory { Повторное_обращение = 1 }
}
