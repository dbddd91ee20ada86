namespace VeldeLin
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>Часть резолюции - резолюция (210)</summary>
    public sealed class Resolution_210
    {
        /// <summary>Регистрационный номер резолюции</summary>
        public string RegNumber { get; set; }

        /// <summary>Резолюция</summary>
        public string ResolutionContent { get; set; }

        /// <summary>Дата поручения по резолюции</summary>
        public string ResolutionDirectionDate
        {
            get
            {
                if (this.ResolutionDirectionDate_DAT.HasValue)
                {
                    // This getter does not truncate the time. It is midnight only when the value
                    // came through SetResolDirDat, because the _DAT setter is public and accepts
                    // any time.
                    return this.ResolutionDirectionDate_DAT.Value.ToString(DatFormats.dat_format);
                }
                else
                {
                    // With no direction date, null is returned and no formatted string is
                    // produced.
                    return null;
                }
            }
        }

        /// <summary>Дата поручения по резолюции</summary>
        [JsonIgnore]
        public DateTime? ResolutionDirectionDate_DAT { get; set; }

        /// <summary>Срок исполнения РК в формате ”%Y-%m-%d %H:%M:%S”</summary>
        public string ResolutionExecutionDate
        {
            // The value is not nullable, so an unset execution date serialises as "0001-01-01
            // 00:00:00" rather than being omitted. Set it through SetResolExeDat before sending.
            get => this.ResolutionExecutionDate_DAT.ToString(DatFormats.dat_format);
        }

        /// <summary>Срок исполнения в формате dd.mm.yyyy</summary>
        [JsonIgnore]
        public DateTime ResolutionExecutionDate_DAT { get; set; }

        /// <summary>Составитель резолюции </summary>
        public string AuthorFullNameAndPosition { get; set; }

        /// <summary>Файлы приложенные к резолюции</summary>
        public List<UploadFile> ResolutionFiles { get; set; }

        /// <summary>Резултат выполнения по резолюции</summary>
        [JsonProperty("ExecutionResultResolution")]
        public List<ExecutionResultResolution_210> ExecutionResults { get; set; }

        /// <summary>Промежуточные результаты</summary>
        [JsonProperty("IntermediateResult")]
        public List<IntermediateResult_210> IntermediateResults { get; set; }

        /// <summary>Итоговые рузультат выполнения резолюции</summary>
        public SummaryResult_210 SummaryResult { get; set; }

        /// <summary>Установить дату поручения</summary>
        /// <param name="dt">дата поручения</param>
        public void SetResolDirDat(DateTime? dt)
        {
            if (dt.HasValue)
            {
                // Stores the date at midnight so the formatted string always ends in 00:00:00.
                this.ResolutionDirectionDate_DAT = dt.Value.Date;
            }
            else
            {
                // Clears the direction date so ResolutionDirectionDate returns null.
                this.ResolutionDirectionDate_DAT = default(DateTime?);
            }
        }

        /// <summary>Установить дату исполения</summary>
        /// <param name="dt">дата исполения</param>
        public void SetResolExeDat(DateTime dt) =>
            this.ResolutionExecutionDate_DAT = dt.Date;

        /// <summary>обоснование продления срока исполнения </summary>
        public string EditExecutionPeriodReason { get; set; } = "";
    }
}
