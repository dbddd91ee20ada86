/*
 * Turns a mouse-up on one of four TextBlock links into a call to Statiko.RaiseOnModeNeedChanged
 * with the matching MainMenuItemKind outbox value, and keeps no state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IPO_SO
{
    /// <summary>
    /// Interaction logic for Uc_00_AllOutbox.xaml
    /// </summary>
    public partial class Uc_00_AllOutbox : UserControl
    {
        public Uc_00_AllOutbox()
        {
            InitializeComponent();
        }

        private void link_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            // A sender that is not a TextBlock, or one whose Name is not link1 through link4, is
            // ignored and nothing is raised.
            if ( tb != null )
            {
                switch ( tb.Name )
                {
                    case "link1":
                        Statiko.RaiseOnModeNeedChanged( MainMenuItemKind.ИСХОДЯЩИЕ_00_ДляОтпр );
                        break;

                    case "link2":
                        Statiko.RaiseOnModeNeedChanged( MainMenuItemKind.ИСХОДЯЩИЕ_01_Отправл );
                        break;

                    case "link3":
                        Statiko.RaiseOnModeNeedChanged( MainMenuItemKind.ИСХОДЯЩИЕ_02_Принято );
                        break;

                    // Each new link needs its own case like this one, because the default branch
                    // raises nothing.
                    case "link4":
                        Statiko.RaiseOnModeNeedChanged( MainMenuItemKind.ИСХОДЯЩИЕ_03_НеПринт );
                        break;

                    default:
                        break;
                }
            }
        }
    }
}
