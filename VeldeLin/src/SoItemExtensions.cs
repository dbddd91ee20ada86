namespace VeldeLin 
{
    using System;
    
    /// <summary>
    /// Собственныe расширения для элемента справочника
    /// </summary>
   	public static class SoItemExtensions
    {
        /// <summary>
        /// Проверка - что объект находится в диапазоне чисел от указанного до бесконечности или указанной даты
        /// </summary>
        /// <param name="item">объект</param>
        public static Boolean IsValid(this ILimitedLifetime item)
        {
            // Both bounds are inclusive, and a null endDate means no end. Today is midnight, so a
            // startDate of today at 10:00 only becomes valid tomorrow.
            return (DateTime.Today >= item.startDate)
                && (DateTime.Today <= item.endDate.GetValueOrDefault(DateTime.MaxValue));
        }
    }
}
