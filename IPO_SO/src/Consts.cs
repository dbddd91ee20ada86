using System.Runtime.CompilerServices;

namespace IPO_SO
{
    /// <summary>
    /// Имя вызывающего метода для записей журнала отправки.
    /// </summary>
    internal static class Consts
    {
        public static string MethodName([CallerMemberName] string callerName = "") => callerName;
    }
}
