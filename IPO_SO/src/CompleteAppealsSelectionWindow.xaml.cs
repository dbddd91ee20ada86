/*
 * WPF window code-behind that loads its markup and keeps a typed handle to its view model.
 */
using System.Windows;
using IPO_SO_Shared;

namespace IPO_SO
{
    /// <summary>
    /// Логика взаимодействия для CompleteAppealsSelectionWindow.xaml
    /// </summary>
    public partial class CompleteAppealsSelectionWindow : Window
    {
        private readonly CompleteAppealsSelectionWindowVM _viewModel;

        public CompleteAppealsSelectionWindow()
        {
            InitializeComponent();
            // Must follow InitializeComponent; a DataContext of any other type makes this cast
            // throw.
            _viewModel = (CompleteAppealsSelectionWindowVM)DataContext;
        }
    }
}
