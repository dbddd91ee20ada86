namespace VeldeLin
{
    using System;
    using System.Collections.Generic;

    /// <summary>Промежуточный результат выполнения по РК</summary>
    public sealed class IntermediateResult_210
    {
        /// <summary>Составитель промежуточного результата выполнения</summary>
        public string AuthorFullNameAndPosition { get; set; }

        /// <summary>Промежуточного результата выполнения</summary>
        public string IntermediateResult { get; set; }

        /// <summary>Электронная подпись, которой подписан промежуточный результат</summary>
        public string SignatureIntermediate { get; set; }

        /// <summary>Дата формирования промежуточного результата выполнения (указывается в случае, если документ исполняется несколькими ответственными)</summary>
        public string Date { get; set; }

        /// <summary>установить дату исполнения в строки для отправки</summary>
        /// <param name="dt">дата</param>
        public void SetDate_DAT(DateTime? dt)
        {
            if (dt.HasValue)
            {
                // The time is cut to midnight, so results formed on the same day get identical
                // Date strings.
                this.Date = dt.Value.Date.ToString(DatFormats.dat_format);
            }
            else
            {
                // A null date leaves Date null. This is the case when only one responsible person
                // executes the document.
                this.Date = null;
            }
        }

        /// <summary>Файлы приложенные к резолюции</summary>
        public List<UploadFile> IntermediateFiles { get; set; }
    }
}
