namespace IPO_SO
{
    /// <summary>
    /// Базовый класс для VM сущностей ИПО.
    /// </summary>
    internal class BaseViewModel : IPO_SO_Shared.BaseSoViewModel
    {
        /// <summary>
        /// Passes the entity id to the shared base view model.
        /// </summary>
        public BaseViewModel(int id) : base(id) { }
    }
}
