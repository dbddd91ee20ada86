using System.ComponentModel;
using EdExtensions;

namespace IPO_SO_Shared
{
    public enum ObjKind
    {
        Входящий,
        Исходящий,
        Справочник,

        // имена, под которыми объект берут блокировки и просмотр пакетов
        InAppeal = Входящий,
        OutAppeal = Исходящий,
        Dictionary = Справочник,
        Ipoess,
        REG_CARD__REF_REGCARDDOC,
    }

    /// <summary>
    /// Numeric values are fixed explicitly; changing one changes what any stored number means.
    /// </summary>
    public enum FileKind
    {
        [Description("Вложение")]               _0_Вложение = 0,
        [Description("Обоснование")]            _1_Обоснование = 1,
        [Description("Служебный")]              _2_Служебный = 2,
        [Description("Сопроводительное письмо")]_3_Сопроводительное_письмо = 3,
        [Description("Файл обращения")]         _4_Файлы_Обращения = 4,
        [Description("Обращение в PDF")]        _5_Обращение_в_PDF = 5
    }

    /// <summary>
    /// Codes come in pairs: the request is N00 and its response is N10, e.g. 500 and 510.
    /// </summary>
    public enum RequestTypeKind
    {
        _100_Получение_обр_со_статусом_Запрос = 100,
        _110_Получение_обр_со_статусом_Ответ = 110,
        _200_Получение_обр_с_опр_номером_RegNumber_Запрос = 200,
        _210_Получение_обр_с_опр_номером_RegNumber_Ответ = 210,
        _300_Регистрация_обр_в_СО_поданного_ранее_в_СО_Запрос = 300,
        _310_Регистрация_обр_в_СО_поданного_ранее_в_СО_Ответ = 310,
        _400_Оставление_обр_без_рассмотрения_по_существу_Запрос = 400,
        _410_Оставление_обр_без_рассмотрения_по_существу_Ответ = 410,
        _500_ОтзывОбр_Запрос = 500,
        _510_ОтзывОбр_Ответ = 510,
        _600_ИсполнениеОбр_Запрос = 600,
        _610_ИсполнениеОбр_Ответ = 610,
        _700_Перенаправление_обр_в_другую_орг_Запрос = 700,
        _710_Перенаправление_обр_в_другую_орг_Ответ = 710,
        _800_Перенаправление_обр_в_другую_орг_частично_Запрос = 800,
        _810_Перенаправление_обр_в_другую_орг_частично_Ответ = 810,
        _900_Перенаправление_обр_в_другую_орг_контроль_Запрос = 900,
        _910_Перенаправление_обр_в_другую_орг_контроль_Ответ = 910
    }

    /// <summary>
    /// Zero means not checked, so a default-initialised value reads as unchecked rather than good
    /// or bad.
    /// </summary>
    public enum SignCheckResult : byte
    {
        НеПроверялась = 0,
        Хорошая = 1,
        Плохая = 2
    }

    /// <summary>
    /// Категория Заявителя
    /// </summary>
    public enum AppealSenderCategoryKind: byte
    {
        /// <summary>
        /// Byte-backed; values are fixed explicitly and must stay within 0..255.
        /// </summary>
        ФизЛицо = 0,
        ЮрЛицо = 1,
        Коллективное = 2,
        Анонимное = 3,
        Запрос = 4,
        Ответ_На_Запрос = 5,

        // имена, под которыми категорию берут регистрация, списки и СО (синонимы - то же значение)
        Гражданин = ФизЛицо,
        Физическое_или_должностное_лицо = ФизЛицо,
        Организация = ЮрЛицо,
        ГруппаЛиц = Коллективное,
        Коллективное_обращение = Коллективное,
        UL = 8,
        Predpr = 9,
        IP = 10,
        GSU = 11
    }

    /// <summary>
    /// Дополнительно
    /// </summary>
    public enum AppealActionKind
    {
        /// <summary>
        /// Регистрировать обращение
        /// </summary>
        _0_Регистрировать,

        /// <summary>
        /// Зарегистрировать отзыв
        /// </summary>
        _1_Регистрировать_отзыв,

        /// <summary>
        /// Принять обращение к сведению
        /// </summary>
        _2_Принять_к_сведению,

        /// <summary>
        /// Оставить обращение без ответа по существу
        /// </summary>
        _3_Оставить_без_регистрации,

        /// <summary>
        /// Автоматический пересчёт (проверка дублей при регистрации)
        /// </summary>
        RecountAutomatic,
    }

    /// <summary>
    /// Статус обновления Справочника в сравнении с Приложеним.
    /// </summary>
    public enum DictionaryStatusKind
    {
        /// <summary>
        /// Members have no explicit values, so they are numbered 0..3 by position and reordering
        /// changes their stored numbers.
        /// </summary>
        [Description("Файл словаря не найден")]
        _0_Missing,

        [Description("Загружается обновление")]
        _1_Downloading,

        [Description("Актуальный")]
        _2_Valid,

        [Description("Обновлен более 7 дней назад")]
        _3_Obsolete,

        // имена, под которыми статус ставят справочники и их обновление (синонимы - то же значение и подпись)
        [Description("Файл словаря не найден")]
        NotExists = _0_Missing,
        [Description("Загружается обновление")]
        Updating = _1_Downloading,
        [Description("Актуальный")]
        Actual = _2_Valid,
        [Description("Актуальный")]
        _0_Ok = _2_Valid,
        [Description("Обновлен более 7 дней назад")]
        Outdated = _3_Obsolete,
        [Description("Обновлён")]
        Updated,
        [Description("Ошибка обновления")]
        Failed,
    }
}
