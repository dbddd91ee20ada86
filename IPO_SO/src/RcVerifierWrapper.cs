/*
 * Runs a pre-send check on an outgoing record card, loading organisation settings when none are
 * passed. It records the outcome on the card itself: ReadyToSent, VerifyErrors and the selected
 * notification text.
 */
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Shared;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace IPO_SO
{
    internal static class RcVerifierWrapper
    {
        /// <summary>
        /// Начать проверку РК
        /// </summary>
        public static async Task StartVerifyAsync(MyOrgStoredSettings ss, OutRcViewModel rcToSend)
        {
            if (rcToSend == null)
                return;

        // Clears the previous result first, so a re-check that passes leaves no stale error text.
        rcToSend.VerifyErrors = string.Empty;
            try
            {
                if (ss == null)
                    //получить настройки организации
                    ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();

                using (var verifier = new RcVerifier(ss))
                {
                    //выполнить проверку
                    Sender_Logger.Instance.Write( $"Проверка перед отправкой, isn:{rcToSend.Isn} для '{rcToSend.SoOperation}'...");
                    await verifier.VerifyAsync(rcToSend);

                    // Picks the first notification text, or null when the list is empty.
                    rcToSend.SelectedNotifyText = rcToSend.NotifiesTexts.FirstOrDefault();

                    // This is logged even when the verifier reported errors: it means the check
                    // ran, not that the card passed.
                    Sender_Logger.Instance.Write("Проверка перед отправкой OK");

                    if (verifier.Errors.Count == 0)
                        rcToSend.ReadyToSent = true;
                    else
                    {
                        rcToSend.ReadyToSent = false;

                        // For example, errors "A" and "B." become "Документ №5 от
                        // <date>:\r\nA;\r\nB..", and the Replace call turns the final ".." into
                        // ".".
                        var allError = ($"Документ №{rcToSend.Number} от {rcToSend.DocDat.ToShortDateString()}"
                            + $":\r\n{string.Join<string>(";\r\n", verifier.Errors)}.")
                            .Replace("..", ".");

                        rcToSend.VerifyErrors = allError;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and shown to the user, not rethrown, so callers continue;
                // a card whose check failed is not ready to send.
                rcToSend.ReadyToSent = false;
                Sender_Logger.Instance.Write(ex);

                EdMessa.ShowError(
                    "Ошибка при проверке РК №" + rcToSend.Number +
                    " от " + rcToSend.DocDat.ToShortDateString() +
                    "\r\n\r\n" + ex.GetRootMessage(), "Ошибка");
            }
        }
    }
}
