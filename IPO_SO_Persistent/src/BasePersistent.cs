using IPO_SO_Shared;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace IPO_SO_Persistent
{
    /// <summary>
    /// Основа всех записей БД ИПО_СО: ключ Id (IDENTITY).
    /// </summary>
    public abstract class BasePersistent
    {
        [Key]
        public int Id { get; set; }
    }

    /// <summary>
    /// Запись с отметками создания/изменения (колонки как в DbUpdater: CREATE_DATE, CREATE_WHO NOT NULL; CHANGE_* NULL).
    /// Создание отмечается при конструировании объекта текущим пользователем.
    /// </summary>
    public abstract class TrackedPersistent : BasePersistent
    {
        protected TrackedPersistent()
        {
            CREATE_DATE = DateTime.Now;
            CREATE_WHO = AppVariables.CurrentUserId;
        }

        public DateTime CREATE_DATE { get; set; }
        public int CREATE_WHO { get; set; }
        public DateTime? CHANGE_DATE { get; set; }
        public int? CHANGE_WHO { get; set; }
    }

    /// <summary>
    /// Владелец потока организации: одна строка на организацию (уникальный индекс IX_OrgId).
    /// </summary>
    public abstract class BaseOwnerStream : BasePersistent
    {
        [Index(IsUnique = true)]
        public int OrgId { get; set; }
        public int UserId { get; set; }
        public string Host { get; set; }
    }
}
