/*
 * View model for one success or failure message: its kind, the kind's description and the text,
 * each exposed through a property whose setter goes through SetPropertyCustom.
 */
using System.Data.Entity;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using EdExtensions;

namespace IPO_SO
{
    /// <summary>
    /// View Model: Вывод события: успешное/неуспешное.
    /// </summary>
    class NotifyTextVM : BaseSoViewModel
    {
        TextKind _TK;

        public NotifyTextVM(TextKind tk, string txt)
        {
            this.TK = tk;
            // TKStr is filled once here from the kind's description; setting TK later does not
            // update it.
            this.TKStr = tk.GetDescription();
            this.Text = txt;
        }

        public TextKind TK
        {
            get { return _TK; }
            set { this.SetPropertyCustom<TextKind>(ref _TK, value); }
        }

        string _TKStr;

        public string TKStr
        {
            get { return _TKStr; }
            set { this.SetPropertyCustom<string>(ref _TKStr, value); }
        }

        string _Text;

        public string Text
        {
            get { return _Text; }
            set { this.SetPropertyCustom<string>(ref _Text, value); }
        }

    }
}
