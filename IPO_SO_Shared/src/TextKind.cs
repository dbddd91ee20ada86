using System.ComponentModel;

namespace IPO_SO_Shared
{
    // Номер по порядку, затем по алфавиту
    /// <summary>
    /// Типы текстовых полей обращения.
    /// </summary>
    public enum TextKind
    {
        /// <summary>
        /// Values are implicit (0, 1, 2) by declaration order and match each name's leading digit.
        /// Inserting or reordering members shifts them.
        /// </summary>
        [Description("Уведомление для заявителя")] _0_NoticeForApplicant,
        [Description("Текст сопроводительного письма")] _1_TransmitLetterText,  // Описание в назначении обращения.
        [Description("Причина изменения срока исполнения")] _2_ExecDateEditReason,

        // Имена, под которыми тексты берёт проверка РК (те же значения и подписи)
        [Description("Уведомление для заявителя")] UvTextForApplicant = _0_NoticeForApplicant,
        [Description("Текст сопроводительного письма")] TransferText = _1_TransmitLetterText,
        [Description("Причина изменения срока исполнения")] ZaprosDopSvedennyi_EReason = _2_ExecDateEditReason,
    }
}
