/*
 * Defines the shared enums and small interfaces of the persistence layer: kinds of incoming
 * entries, appeal visibility states, operation kinds and user-log categories. The interfaces
 * expose an owning organisation, a user request id or a file id. Several enums give one value more
 * than one name. Aliases compare equal, so code using either name reads and writes the same stored
 * number.
 */
using IPO_SO_Shared;
using System.ComponentModel;

namespace IPO_SO_Persistent
{
    /// <summary>
    /// типы записей обращение запрос ответ
    /// </summary>
    public enum InEntityKind
    {
        [Description(@"Обращение")]
        Обращение=0,
        [Description(@"Запрос")]
        ЗО_Запрос=1,
        [Description(@"Ответ на запрос")]
        ЗО_Ответ=2
    }
    /// <summary>
    /// Restricted and Removed are aliases of Скрыт and Удалён, so a stored 1 or 2 matches either
    /// name.
    /// </summary>
    public enum AppealVisibilityKind
    {
        Видимый=0,
        Скрыт=1,
        Удалён=2,
        Restricted=Скрыт,
        Removed=Удалён
    }
    /// <summary>
    /// признак того что запись организации авторизована и можно посылать запросы
    /// </summary>
    public interface IOrgOwner
    {
        DB_Organization OwnerOrg { get; set; }
    }
    public interface IUserRequestContainer
    {
        int UserRequestId { get; set; }
    }
    public interface IFileViewModel
    {
        int Id { get; }       
    }
    /// <summary>
    /// Register through Cleaner alias the numbered members 0 to 4, so only eight distinct values
    /// exist (0 to 7). Each alias repeats its base member's Description, so looking up the text by
    /// either name gives the same result.
    /// </summary>
    public enum CheckinTypeKind: int
    {
        [Description(@"Регистрация в СЭД")]
        _0_Регистрация_в_СЭД = 0,
        [Description(@"Отправка в СО")]
        _1_Отправка_в_СО = 1,
        [Description(@"Проверка")]
        _2_Проверка = 2,
        [Description(@"Скачивание справочников")]
        _3_Скачивание_справочников = 3,
        [Description(@"Очистка БД")]
        _4_Очистка_БД = 4,
        [Description(@"Редактирование")]
        Edit = 5,
        [Description(@"Создание РК")]
        CreateRC = 6,
        [Description(@"Редактирование РК")]
        EditRC = 7,
        [Description(@"Регистрация в СЭД")]
        Register = _0_Регистрация_в_СЭД,
        [Description(@"Регистрация в СЭД")]
        Obj = _0_Регистрация_в_СЭД,
        [Description(@"Отправка в СО")]
        Rc_sender = _1_Отправка_в_СО,
        [Description(@"Проверка")]
        Control = _2_Проверка,
        [Description(@"Скачивание справочников")]
        DOWN_SPR = _3_Скачивание_справочников,
        [Description(@"Очистка БД")]
        Cleaner = _4_Очистка_БД
    }
    /// <summary>
    /// Aliases share numbers: RcDeleting and ClearHistory are both 1, so rows written under one
    /// name are found when filtering by the other. JustInformation is 5 and Info is 4.
    /// </summary>
    public enum UserLogKind
    {
        общий = 0,
        очистка_базы = 1,
        очистка_логов = 2,
        действие_с_обращением = 3,
        активация_лицензии = 4,
        действие_с_пользователем = 5,
        // имена, под которыми пишут и читают вызывающие; история очистки читает ClearHistory, очистка пишет RcDeleting
        JustInformation = действие_с_пользователем,
        RcDeleting = очистка_базы,
        ClearHistory = очистка_базы,
        UserLog = очистка_логов,
        InAppealLeavedNonReg = действие_с_обращением,
        Info = активация_лицензии
    }
}
