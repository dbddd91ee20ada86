/*
 * Turns a mouse-up on one of three TextBlock links into a call to Statiko.RaiseOnModeNeedChanged
 * with the matching MainMenuItemKind inbox value, and keeps no state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IPO_SO
{
    /// <summary>
    /// Interaction logic for Uc_00_AllInbox.xaml
    /// </summary>
    public partial class Uc_00_AllInbox : UserControl
    {
        public Uc_00_AllInbox()
        {
            InitializeComponent();
        }

        private void link_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The sender is matched by its Name, so a TextBlock renamed without updating its case
            // here falls to default and its click does nothing.
            TextBlock tb = sender as TextBlock;
            if ( tb != null )
            {
                switch ( tb.Name )
                {
                    case "link1":
                        Statiko.RaiseOnModeNeedChanged( MainMenuItemKind.ВХОДЯЩИЕ_00_ДляРег );
                        break;

                    case "link2":
                        Statiko.RaiseOnModeNeedChanged( MainMenuItemKind.ВХОДЯЩИЕ_01_ЗарСЭД );
                        break;

                    case "link3":
                        Statiko.RaiseOnModeNeedChanged( MainMenuItemKind.ВХОДЯЩИЕ_02_Оставл );
                        break;

                    default:
                        break;
                }
            }
        }
    }
}
