using System;

namespace IPO_SO
{
    /// <summary>
    /// Строка истории очистки БД (из журнала пользователей, вид ClearHistory)
    /// </summary>
    internal sealed class CleanHistoryItem
    {
        public DateTime DateTs { get; set; }
        public string Action { get; set; }
        public string UserIpo { get; set; }
        public string Host { get; set; }
        public string UserIpoOrgName { get; set; }
    }
}
