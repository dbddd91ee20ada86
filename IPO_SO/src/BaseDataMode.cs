/*
 * Keeps the state shared by document list modes: the loaded and filtered lists, the selected
 * document, the filter text, the title and whether files are enabled. Derived modes supply
 * Filtrate and may override VerifyFileEds. CalcFileVisibility maps an operation to whether its
 * files matter, and Clear_BDM resets the list state.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using IPO_SO_Shared;

namespace IPO_SO
{
    /// <summary>
    /// Режим-список документов: SourceDataList - всё загруженное, MainDocsList - прошедшее фильтр DocsFilter
    /// </summary>
    internal abstract class BaseDataMode<T> : BaseModeVm where T : class
    {
        /// <summary>
        /// Starts as an empty array rather than null, so it can be enumerated before anything is
        /// loaded. Clear_BDM restores the same state.
        /// </summary>
        public T[] SourceDataList { get; set; } = new T[0];
        /// <summary>
        /// Get-only, so the same collection instance lives as long as the mode. Clear_BDM empties
        /// it instead of replacing it, which keeps existing bindings attached.
        /// </summary>
        public ObservableCollection<T> MainDocsList { get; } = new ObservableCollection<T>();

        private T _SelectedDoc;
        public T SelectedDoc
        {
            get => _SelectedDoc;
            set => SetPropertyCustom(ref _SelectedDoc, value);
        }

        private string _DocsFilter;
        public string DocsFilter
        {
            get => _DocsFilter;
            set => SetPropertyCustom(ref _DocsFilter, value);
        }

        private string _DocTitle;
        public string DocTitle
        {
            get => _DocTitle;
            set => SetPropertyCustom(ref _DocTitle, value);
        }

        /// <summary>
        /// Files start enabled.
        /// </summary>
        private bool _FilesIsEnabled = true;
        public bool FilesIsEnabled
        {
            get => _FilesIsEnabled;
            set => SetPropertyCustom(ref _FilesIsEnabled, value);
        }

        public ICommand VerifyFileEdsCommand { get; set; }

        /// <summary>Перестраивает MainDocsList из SourceDataList по DocsFilter</summary>
        protected abstract void Filtrate();

        /// <summary>
        /// The default does nothing; modes that check file signatures override it.
        /// </summary>
        protected virtual void VerifyFileEds() { }

        /// <summary>
        /// Files go with the operations whose check before sending (RcVerifier) looks at the files
        /// or whose sending (AppealSender) sends the marked files.
        /// </summary>
        protected bool CalcFileVisibility(SoOperationKind operation)
        {
            // Only the listed operations return true. Any other value, including none, falls to
            // default and returns false.
            switch (operation)
            {
                case SoOperationKind.Оставить_обращение_без_рассмотрения_по_существу:
                case SoOperationKind.Обращение_от_выраженных_чувств_или_некорректное:
                case SoOperationKind.Повторное_обращение_без_рассмотрения:
                case SoOperationKind.DENY:
                case SoOperationKind.Предоставить_Ответ_по_существу_Статус_IV:
                case SoOperationKind.Предоставить_Разъяснение_Заявителю_по_обращению_ранее_оставленному_без_рассмотрения_по_существу:
                case SoOperationKind._013_Завершить_процесс_рассмотрения_обращения:
                case SoOperationKind.CLOSE_WITH_RESPONSE:
                case SoOperationKind.Отозвать_обращение:
                case SoOperationKind.PriznatqUtrativIimRazyasneno:
                case SoOperationKind.Переадресовать_часть_вопросов_по_обращению:
                case SoOperationKind.Переадресовать_обращение_полностью:
                case SoOperationKind.Перенаправить_повторное_обращение:
                case SoOperationKind._400_Отправить_запрос_по_обращению:
                case SoOperationKind._500_Отправить_ответ_на_запрос:
                case SoOperationKind.Обращение_организации_для_разъяснения_гражданином:
                case SoOperationKind.Контроль_исполнения_обращения_ввод_контрольной_даты:
                case SoOperationKind._107_Создать_обращение_со_статусом_Зарегистрировано:
                case SoOperationKind._111_Создать_обращение_со_статусом_Оставлено_без_рассмотрения_по_существу:
                case SoOperationKind._119_Зарегистрировать_обращение_и_принять_его_к_сведению:
                case SoOperationKind.UNLOAD:
                case SoOperationKind._600_Загрузить_обращение:
                    return true;
                default:
                    return false;
            }
        }

        protected void Clear_BDM()
        {
            // The selection is cleared before the list is emptied, so SelectedDoc never refers to
            // an item that is gone. DocsFilter and FilesIsEnabled are left unchanged.
            SelectedDoc = null;
            MainDocsList.Clear();
            SourceDataList = new T[0];
            DocTitle = null;
        }
    }
}
