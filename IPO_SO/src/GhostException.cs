using System;

namespace IPO_SO
{
    /// <summary>
    /// Прерывание проверки без сообщения: пользователь уже выбрал, что делать дальше
    /// </summary>
    internal sealed class GhostException : Exception
    {
        public GhostException(string message) : base(message) { }
    }
}
