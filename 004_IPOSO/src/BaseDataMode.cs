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
        public T[] SourceDataList { get; set; } = new T[0];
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

        private bool _FilesIsEnabled = true;
        public bool FilesIsEnabled
        {
            get => _FilesIsEnabled;
            set => SetPropertyCustom(ref _FilesIsEnabled, value);
        }

        public ICommand VerifyFileEdsCommand { get; set; }

        /// <summary>Перестраивает MainDocsList из SourceDataList по DocsFilter</summary>
        protected abstract void Filtrate();

        protected virtual void VerifyFileEds() { }

        /// <summary>
        /// Files go with the operations whose check before sending (RcVerifier) looks at the files.
        /// </summary>
        protected bool CalcFileVisibility(SoOperationKind operation)
        {
            switch (operation)
            {
                case SoOperationKind.Оставить_обращение_без_рассмотрения_по_существу:
                case SoOperationKind.Предоставить_Ответ_по_существу_Статус_IV:
                case SoOperationKind.Отозвать_обращение:
                case SoOperationKind.Переадресовать_часть_вопросов_по_обращению:
                case SoOperationKind.Переадресовать_обращение_полностью:
                    return true;
                default:
                    return false;
            }
        }

        protected void Clear_BDM()
        {
            SelectedDoc = null;
            MainDocsList.Clear();
            SourceDataList = new T[0];
            DocTitle = null;
        }
    }
}
