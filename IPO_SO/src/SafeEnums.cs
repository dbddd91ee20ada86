/*
 * Declares the enums shared across the application for notifications, send results, dictionary
 * update sources, registration actions, license states, redirect kinds and version comparison;
 * Description attributes carry the display text for license states and redirect kinds.
 */
using System.ComponentModel;

namespace IPO_SO
{
    internal enum NotificationType
    {
        Info,
        Success,
        Warning,
        Error
    }

    public enum SentKind
    {
        _0_Sended,
        _1_Passed,
        _2_Failed,
    }

    public enum DictionaryUpdateSource
    {
        _0_SoSite,
        _1_IpoDb
    }

    public enum RegActionKind
    {
        ПродолжитьРегСэд,
        ПодготовитьДляСО
    }

    #region License

    /// <summary>
    /// виды состояния лицензии
    /// </summary>
    internal enum LicStatusForActivation
    {
        [Description("Лицензия отсутствует")]
        Лицензия_отсутствует,
        [Description("Нарушена целостность файла лицензии")]
        Нарушена_целостность_файла_лицензии,
        [Description("Действительна")]
        Действительна,
        [Description("Действительна частично")]
        Действительна_частично,
        [Description("Недействительна")]
        Недействительна,
        [Description("Требует активации")]
        Требует_активации,
    }

    #endregion

    /// <summary>
    /// Виды переходов
    /// </summary>
    public enum RedirectToKind
    {
        [Description("")]
        None,
        [Description("Перенаправить")]
        Перенаправить,
        [Description("Перенаправить в обособленное")]
        Перенаправить_в_обособленное,
        [Description("Данные не введены")]
        Данные_не_введены,
        /// <summary>
        /// Не_перенаправлять shares the value 0 with None, so the values are None 0, Перенаправить
        /// 1, Перенаправить_в_обособленное 2 and Данные_не_введены 3. Enum.ToString on 0 may return
        /// either name, and both carry an empty description.
        /// </summary>
        [Description("")]
        Не_перенаправлять = None,
    }

    /// <summary>
    /// Результаты сравнения версий
    /// </summary>
    public enum VersionCompareResult
    {
        Выше,
        Ниже,
        Равна
    }
}
