/*
 * Dialog for choosing which of the given administrative territories to unload, plus naming
 * options. The constructor fills the view model with one checked entry per region; OK copies the
 * options and maps checked names back to the original items through their ToString text. The view
 * model is taken from DataContext after InitializeComponent; if it is not a DictUnloadParamsVM,
 * _vm stays null.
 */
using VeldeLin;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace IPO_SO.Views
{
    /// <summary>
    /// Логика взаимодействия для DictUnloadParamsWindow.xaml
    /// </summary>
    public partial class DictUnloadParamsWindow : Window
    {
        /// <summary>
        /// Filled by OkButtonClick in the order of checked regions; a name without a match adds the
        /// default value.
        /// </summary>
        public List<ReAdministrativeTerritories_ITEM> result = new List<ReAdministrativeTerritories_ITEM>(7);
        DictUnloadParamsVM _vm;
        public bool IsAddMainRegion = false;
        public bool NameWithNumbers = false;
        List<ReAdministrativeTerritories_ITEM> inRegions = new List<ReAdministrativeTerritories_ITEM>(7);

        public DictUnloadParamsWindow(Window owner, List<ReAdministrativeTerritories_ITEM> regions)
        {
            InitializeComponent();
            Owner = owner;


            if (DataContext is DictUnloadParamsVM vm)
            {
                _vm = vm;
                vm.Init(regions);
            }
            inRegions = regions;
        }

        private void OkButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog, but the rest of this
            // handler still runs before the caller reads the fields.
            DialogResult = true;
            IsAddMainRegion = _vm.IsAddMainRegion;
            NameWithNumbers = _vm.NameWithNumbers;

            foreach (var region in _vm.Regions.Where(x => x.IsChecked))
            {
                // Matching is by ToString text, so duplicate names all map to the first matching
                // item.
                var r = inRegions.FirstOrDefault(x => x.ToString() == region.Name);
                result.Add(r);
            }
        }

        private void CheckBox_IsEnabledChanged(object sender, RoutedEventArgs e)
        {
            // IsOkButtonEnabled is computed rather than stored, so its change notification has to
            // be raised by hand.
            _vm.OnPropertyChanged(nameof(DictUnloadParamsVM.IsOkButtonEnabled));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_vm == null)
                return;

            // Raised once on load so the OK button reflects the initial checks.
            _vm.OnPropertyChanged(nameof(DictUnloadParamsVM.IsOkButtonEnabled));
        }
    }

    public class DictUnloadParamsVM : IPO_SO_Shared.BaseSoViewModel
    {
        public void Init(List<ReAdministrativeTerritories_ITEM> regions)
        {
            foreach (var region in regions)
            {
                // Every region starts checked, so OK is enabled at first whenever the list is
                // non-empty.
                Regions.Add(new Region() { Name = region.ToString(), IsChecked = true});
            }
        }

        private bool _isAddMainRegion = true;
        public bool IsAddMainRegion
        {
            get => _isAddMainRegion;
            set => SetPropertyCustom(ref _isAddMainRegion, value);
        }

        /// <summary>
        /// False for an empty region list.
        /// </summary>
        public bool IsOkButtonEnabled => Regions.Any(x => x.IsChecked);


        /// <summary>
        /// OkButtonClick copies NameWithNumbers but not this flag.
        /// </summary>
        private bool _nameWithoutNumbers = true;
        public bool NameWithoutNumbers
        {
            get => _nameWithoutNumbers;
            set => SetPropertyCustom(ref _nameWithoutNumbers, value);
        }

        private bool _nameWithNumbers= false;
        public bool NameWithNumbers
        {
            get => _nameWithNumbers;
            set => SetPropertyCustom(ref _nameWithNumbers, value);
        }

        public List<Region> Regions { get; set; } = new List<Region>();
    }

    /// <summary>
    /// One selectable region entry: a display name and a check flag, both notifying on change.
    /// </summary>
    public class Region : IPO_SO_Shared.BaseSoViewModel
    {
        private string _name = "";
        public string Name
        {
            get => _name;
            set => SetPropertyCustom(ref _name, value);
        }

        private bool _isChecked = true;
        public bool IsChecked
        {
            get => _isChecked;
            set => SetPropertyCustom(ref _isChecked, value);
        }
    }
}
