namespace IPO_SO_Persistent
{
    /// <summary>
    /// Вид очистки БД. All удаляет записи целиком, прочие виды только обнуляют содержимое файлов.
    /// Значение выбора на вкладке очистки (0 - "Удалить всё", иначе "Только содержимое файлов") приводится к этому типу.
    /// </summary>
    public enum CleanKind
    {
        All = 0,
        NotEmpty = 1,
        AllAppealData = All,
        JustInFilesContents = NotEmpty,
        /// <summary>
        /// Выбор по умолчанию при открытии вкладки: только содержимое файлов.
        /// </summary>
        WithoutAnswers = NotEmpty
    }

    /// <summary>
    /// Вид удаляемого объекта (Id читается вместе с ним)
    /// </summary>
    public enum ObjToDeleteKind
    {
        InAppeal,
        OutAppeal,
        MisFile
    }
}
