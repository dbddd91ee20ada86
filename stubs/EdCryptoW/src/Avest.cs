// Заглушка библиотеки EdCryptoW (пространство EdCryptoW.CryptAPI.Avest), написанная по её вызовам
// из IPO_SO. Криптопровайдера и токена здесь нет: открепленную ЭЦП проверяет SignedCms из .NET
// Framework, а подписи, алгоритм которых знает только провайдер, считаются непроверенными.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Windows;

namespace EdCryptoW.CryptAPI.Avest
{
    public enum AvCmResult { Success = 0, BadSignature, ProviderNotAvailable }

    [Flags]
    public enum AvCmVerifySignFlag { }

    public class AvCmResultModel
    {
        internal AvCmResultModel(AvCmResult code, string text) { Code = code; Text = text; }
        public AvCmResult Code { get; }
        public string Text { get; }
        public bool IsHaveErrors => Code != AvCmResult.Success;
    }

    public static class AvConnector
    {
        /// <summary>Провайдера и токена здесь нет, загружать нечего.</summary>
        public static void Connect(bool showUi) { }
    }

    public static class AvVerifier
    {
        // Ключи RSA, DSA, ECDSA: их проверяет сам .NET Framework
        private static readonly string[] FrameworkKeyOids = { "1.2.840.113549.1.1.1", "1.2.840.10040.4.1", "1.2.840.10045.2.1" };

        public static AvCmResultModel AvVerifyEdsAsBase64(string dataFilePath, string base64Sig) => Verify(dataFilePath, Convert.FromBase64String(base64Sig));

        public static AvCmResultModel AvVerifyEdsAsFile(string dataFilePath, string sigFilePath) => Verify(dataFilePath, File.ReadAllBytes(sigFilePath));

        private static AvCmResultModel Verify(string dataFilePath, byte[] sig)
        {
            SignedCms cms;
            try { cms = Pkcs7.Decode(sig, File.ReadAllBytes(dataFilePath)); }
            catch (CryptographicException ex) { return new AvCmResultModel(AvCmResult.ProviderNotAvailable, "ЭЦП не прочитана без криптопровайдера: " + ex.Message); }
            var signer = cms.SignerInfos.Count > 0 ? cms.SignerInfos[0] : null;
            try
            {
                // Только подпись: цепочку сертификатов и СОС проверяет провайдер
                cms.CheckSignature(true);
            }
            catch (CryptographicException ex)
            {
                return FrameworkKeyOids.Contains(signer?.Certificate?.PublicKey.Oid.Value)
                    ? new AvCmResultModel(AvCmResult.BadSignature, "ЭЦП неверна: " + ex.Message)
                    : new AvCmResultModel(AvCmResult.ProviderNotAvailable, "ЭЦП не проверена: криптопровайдер не подключен (" + ex.Message + ")");
            }
            return new AvCmResultModel(AvCmResult.Success, $"ЭЦП верна. Подписант: {new StdCert(sig).HolderName}, время подписи: {SignDateTimeExtractor.GetSignDateTime(sig)}");
        }
    }

    public static class WindowHelper
    {
        public static void ShowPkcsMessageInfo(Window owner, string dataPath, string descr, string sigPath) => ShowPkcsMessageInfo(owner, dataPath, descr, new[] { sigPath });

        /// <summary>Проверяет каждую ЭЦП файла и показывает итог одним сообщением.</summary>
        public static void ShowPkcsMessageInfo(Window owner, string dataPath, string descr, string[] sigPaths, AvCmVerifySignFlag flags = default)
        {
            var results = sigPaths.Select(p => AvVerifier.AvVerifyEdsAsFile(dataPath, p)).ToArray();
            var text = string.Join("\r\n\r\n", results.Select((r, i) => $"ЭЦП {i + 1}: {r.Text}"));
            MessageBox.Show(owner, text, descr ?? Path.GetFileName(dataPath), MessageBoxButton.OK,
                results.Any(r => r.IsHaveErrors) ? MessageBoxImage.Warning : MessageBoxImage.Information);
        }
    }
}
