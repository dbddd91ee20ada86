namespace VeldeLin
{
    using System;
    using System.Collections.Generic;

    /// <summary>Результат выполнения РК</summary>
    public sealed class ExecutionResultResolution_210
    {
        /// <summary>
        /// Backing field for ExecutionResult. It stays null until the setter first runs.
        /// </summary>
        private string _ExecutionResult;

        /// <summary>ФИО и должность</summary>
        public string FullNameAndPosition { get; set; }

        /// <summary>Результат выполнения</summary>
        public string ExecutionResult
        {
            get => this._ExecutionResult;
            // Null or empty input is stored as "-", so once assigned the result is never blank. A
            // field that was never assigned still reads null.
            set =>
                this._ExecutionResult = string.IsNullOrEmpty(value)
                    ? "-"
                    : value;
        }

        /// <summary>РК прислана на исполнение этому госорганц</summary>
        public string ExecutorEndDate { get; set; }

        /// <summary>установить дату исполнения в строки для отправки</summary>
        /// <param name="dt">дата</param>
        public void SetExecutorEndDate_DAT(DateTime? dt)
        {
            if (dt.HasValue)
            {
                // The time part is dropped first, so the string always ends in " 00:00:00" in the
                // yyyy-MM-dd HH:mm:ss form.
                this.ExecutorEndDate = dt.Value.Date.ToString(DatFormats.dat_format);
            }
            else
            {
                // No date clears the previously formatted value instead of leaving it stale.
                this.ExecutorEndDate = null;
            }
        }

        /// <summary>Срок исполнения у такого то госоргана, но может быть разный срок исполнения внутри нее</summary>
        public string ExecutorEndDueDate { get; set; }

        /// <summary>установить дату исполнения в строки для отправки</summary>
        /// <param name="dt">дата</param>
        public void SetExecutorEndDueDate_DAT(DateTime? dt)
        {
            if (dt.HasValue)
            {
                // This uses the same midnight truncation and format as ExecutorEndDate, so both
                // due and end dates compare by day.
                this.ExecutorEndDueDate = dt.Value.Date.ToString(DatFormats.dat_format);
            }
            else
            {
                // A null input clears the due date.
                this.ExecutorEndDueDate = null;
            }
        }

        /// <summary>Файлы приложенные к результату выполнения</summary>
        public List<UploadFile> ResultFiles
        {
            get;
            set;
        }
    }
}
