using EdExtensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EdWpfPack;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using System.Data.SqlClient;
using System.Windows;
using System.Data.Entity;

namespace IPO_SO
{
    internal sealed partial class PacketViewerWindowVM
    {
        #region Data

        /// <summary>
        /// Определяет, с чем работаем - с ВХОДЯЩИМИ или ИСХОДЯЩИМИ
        /// </summary>
        ObjKind _objKind;
        /// <summary>
        /// Исходный запрос 1-:-1
        /// </summary>
        string sourceRequestFull;
        /// <summary>
        /// Исходный ответ 1-:-1
        /// </summary>
        string sourceResponseFull;
        /// <summary>
        /// Подпись для экспорта (ВходящеИсходящийЙД_РегНомер)
        /// </summary>
        public string Details;
        /// <summary>
        /// Starts as an empty array rather than null, so the Length check in DoExport is safe even
        /// if InitAsync never ran.
        /// </summary>
        int[] _filesIds = new int[0];

        #endregion
    }
}
