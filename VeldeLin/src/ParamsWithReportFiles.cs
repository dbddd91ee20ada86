/*
 * Abstract login-parameter base that adds a list of report files, settable only inside this
 * assembly; the key goes unchanged to BaseLoginParams.
 */
namespace VeldeLin
{
    using System.Collections.Generic;

    /// <summary>Запросы с файлами</summary>
    public abstract class ParamsWithReportFiles : BaseLoginParams
    {
        /// <summary>base</summary>
        /// <param name="key">ключ</param>
        public ParamsWithReportFiles(string key)
            : base(key)
        {
        }

        /// <summary>Файлы отчета</summary>
        public List<OutReportFile> ReportFiles
        {
            get;
            internal set;
        }
    }
}
