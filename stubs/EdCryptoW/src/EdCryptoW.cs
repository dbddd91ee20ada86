// Заглушка библиотеки EdCryptoW, написанная по её вызовам из IPO_SO. Криптопровайдера и токена
// здесь нет: блоб PKCS#7 (ЭЦП) читает SignedCms из .NET Framework.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Windows;

namespace EdCryptoW
{
    internal static class Pkcs7
    {
        /// <summary>Разбор ЭЦП; с содержимым - как открепленной подписи к нему.</summary>
        internal static SignedCms Decode(byte[] sig, byte[] content = null)
        {
            var cms = content == null ? new SignedCms() : new SignedCms(new ContentInfo(content), true);
            cms.Decode(sig);
            return cms;
        }
    }

    /// <summary>Сертификат первого подписанта ЭЦП.</summary>
    public class StdCert
    {
        public StdCert(byte[] sig) : this(sig, IntPtr.Zero) { }
        /// <param name="hProv">Дескриптор провайдера: без провайдера не используется.</param>
        public StdCert(byte[] sig, IntPtr hProv)
        {
            HolderName = Pkcs7.Decode(sig).SignerInfos[0].Certificate?.GetNameInfo(X509NameType.SimpleName, false);
        }
        public string HolderName { get; }
    }

    public static class SignDateTimeExtractor
    {
        public static DateTime? GetSignDateTime(string base64) => GetSignDateTime(Convert.FromBase64String(base64));

        /// <summary>Время подписи из подписанного атрибута signingTime первого подписанта, иначе null.</summary>
        public static DateTime? GetSignDateTime(byte[] sig)
        {
            foreach (var a in Pkcs7.Decode(sig).SignerInfos[0].SignedAttributes)
                if (a.Oid.Value == "1.2.840.113549.1.9.5") return new Pkcs9SigningTime(a.Values[0].RawData).SigningTime.ToLocalTime();
            return null;
        }
    }

    public static class EdsContentParser
    {
        /// <summary>Есть ли в ЭЦП подписанный атрибут с OID ...1.7.1, текст которого в несколько строк.</summary>
        public static bool IsEdsContainsEosMultiAttr(string base64)
        {
            foreach (var si in Pkcs7.Decode(Convert.FromBase64String(base64)).SignerInfos)
                foreach (var a in si.SignedAttributes)
                    if (a.Oid.Value.EndsWith(".1.7.1"))
                        foreach (var v in a.Values)
                        {
                            // Пропуск тега и длины DER, чтобы байт длины не сошёл за перевод строки
                            var raw = v.RawData;
                            int start = raw[1] < 0x80 ? 2 : 2 + (raw[1] & 0x7F);
                            if (Array.IndexOf(raw, (byte)'\n', start) >= 0) return true;
                        }
            return false;
        }
    }

    public static class CrlHelper
    {
        /// <summary>СОС хранит криптопровайдер; без него проверить их нельзя, о чём и сообщается.</summary>
        public static void CheckForExpiredCrlsUI()
        {
            MessageBox.Show("Проверка СОС недоступна: криптопровайдер не подключен.", "СОС", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
