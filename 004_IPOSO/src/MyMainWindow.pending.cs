// Stand-in of the two members that Statiko (Logic.St.cs) uses, until issue 14 brings MyMainWindow.xaml and
// MainModeWindow.xaml.cs into the build: issue 14 deletes this file then.
namespace IPO_SO
{
    public partial class MyMainWindow : System.Windows.Window
    {
        public static MyMainWindow Instance;
        internal dynamic _vm;
    }
}
