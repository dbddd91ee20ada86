using System.ComponentModel;

namespace IPO_SO_Shared
{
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
    }
}
