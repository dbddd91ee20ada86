using EdWpfPack;

namespace IPO_SO
{
    /// <summary>
    /// Класс для чекбоксов в режиме работы с ошибочными подразделениями
    /// </summary>
    internal sealed class OrgToClear : EdBaseViewModel
    {
        /// <summary>
        /// Bound to a checkbox; its setter raises change notification, while Id, OrgName and
        /// Deleted do not.
        /// </summary>
        private bool _IsChecked;
        public bool IsChecked
        {
            get => _IsChecked;
            set => this.SetPropertyCustom(ref _IsChecked, value);
        }
        public int Id { get; set; }
        public string OrgName { get; set; }
        public bool Deleted { get; set; }
    }
}
