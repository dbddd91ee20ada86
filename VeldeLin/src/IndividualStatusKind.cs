/*
 * Lists three citizenship statuses of an individual, with fixed values 1 to 3 and readable
 * descriptions.
 */
namespace VeldeLin
{
    public enum IndividualStatusKind
    {
        [System.ComponentModel.Description("Гражданин РБ")]
        _1_Гражданин = 1,

        [System.ComponentModel.Description("Иностранный гражданин")]
        _2_Иностранец = 2,

        [System.ComponentModel.Description("Лицо без гражданства")]
        _3_ЛицоБезГражданства = 3
    }
}
