using System;

namespace IPO_SO
{
    /// <summary>
    /// Действующая лицензия и организация текущего пользователя
    /// </summary>
    internal static class LicManager
    {
        public static AppLicense AL { get; set; }
        public static Guid ClientId { get; private set; }

        public static void SetClientId(Guid clientId) => ClientId = clientId;

        /// <summary>
        /// The licence decoder is not part of these sources: every key is refused, so the program runs unlicensed.
        /// </summary>
        public static AppLicense Decrypt(string key, string data) => null;
    }
}
