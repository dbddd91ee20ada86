/*
 * Holds one bindable Text value whose setter notifies through SetPropertyCustom.
 */
using IPO_SO_Shared;

namespace IPO_SO.Themes
{
    internal class LoadingUC_VM : BaseSoViewModel
    {
        private string _text;
        public string Text
        {
            get => _text;
            set => SetPropertyCustom(ref _text, value);
        }
    }
}
