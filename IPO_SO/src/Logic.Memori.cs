using System;

namespace IPO_SO
{
    /// <summary>
    /// Не сильно увлекайтесь управлением памяти. Она и так управляется xamlами 
    /// (ведь используется биндинг, то Garbage Collecter сам понимает, что удалять. На самом деле намёки на просьбу снести всё из памяти есть, 
    /// но есть и механика работы программы (например этого механизма мало в случае использования объектов из библиотеки docX), 
    /// поэтому GC может не стартануть автоматом вовремя.
    /// </summary>
    internal sealed class Memori
    {
        /// <summary>
        /// Ручная сборка
        /// </summary>
        public static void ForceClean()
        {
            // The second collection picks up objects whose finalizers ran during the wait, so
            // memory held by them is freed in the same call.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
