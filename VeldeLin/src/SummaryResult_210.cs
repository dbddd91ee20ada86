namespace VeldeLin
{
    using System.Collections.Generic;

    /// <summary>Итоговый результат выполнения по РК</summary>
    public sealed class SummaryResult_210
    {
        /// <summary>Должностное (служебное) лицо, подписашее итоговый результат выполнения по резолюции</summary>
        public string SignerFullNameAndPosition { get; set; }

        /// <summary>Результат выполнения по резолюции</summary>
        public string Result { get; set; }

        /// <summary>Электронная подпись, которой подписано письменное (документированное) уведомление </summary>
        public string SignatureResult { get; set; }

        /// <summary>Файлы приложенные к результату выполнения</summary>
        public List<UploadFile> ResultFiles { get; set; }
    }
}
