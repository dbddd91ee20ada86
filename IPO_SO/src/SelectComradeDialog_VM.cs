/*
 * Holds the citizens offered for one applicant and the current choice. SetItems fills the full
 * list, clears the filter and preselects a citizen. Filter then narrows Items from that full list.
 * Accepting needs both a selection and IsFormEnabled.
 */
using System.Linq;
using EdDelo;
using EdExtensions;
using IPO_SO_Shared;
using VeldeLin;

namespace IPO_SO
{
    /// <summary>
    /// Выбор заявителя среди граждан СЭД: найденные по фамилии (и организации), лучшие совпадения первыми.
    /// </summary>
    internal sealed class SelectComradeDialog_VM : BaseSoViewModel
    {
        CitizenViewModel[] _all = new CitizenViewModel[0];

        public string ApplicantInfo { get; private set; }

        CitizenViewModel[] _Items = new CitizenViewModel[0];
        public CitizenViewModel[] Items { get => _Items; private set => SetPropertyCustom(ref _Items, value); }

        CitizenViewModel _SelectedSedCitizen;
        public CitizenViewModel SelectedSedCitizen
        {
            get => _SelectedSedCitizen;
            // IsAcceptEnabled is computed, so each of its two inputs raises its change notice by
            // hand.
            set { SetPropertyCustom(ref _SelectedSedCitizen, value); OnPropertyChanged(nameof(IsAcceptEnabled)); }
        }

        string _Filter;
        /// <summary>Часть ФИО или примечания</summary>
        public string Filter
        {
            get => _Filter;
            set
            {
                SetPropertyCustom(ref _Filter, value);
                // A null or empty filter shows every citizen; otherwise a citizen stays when Fio
                // or Note contains the text, case ignored.
                Items = string.IsNullOrEmpty(value) ? _all : _all.Where(x => x.Fio.ContainsIgnoreCase(value) || x.Note.ContainsIgnoreCase(value)).ToArray();
            }
        }

        bool _IsFormEnabled;
        public bool IsFormEnabled
        {
            get => _IsFormEnabled;
            set { SetPropertyCustom(ref _IsFormEnabled, value); OnPropertyChanged(nameof(IsAcceptEnabled)); }
        }

        public bool IsAcceptEnabled => IsFormEnabled && SelectedSedCitizen != null;

        bool _pbii;
        /// <summary>Идёт обработка (индикатор)</summary>
        public bool pbii { get => _pbii; set => SetPropertyCustom(ref _pbii, value); }

        public void SetItems(SO_IndividualDetailsData idd, DpRegion sedRegionBySOATO, CitizenViewModel[] citizens)
        {
            ApplicantInfo = $"{idd.GetFio()}; {idd.Address?.GetFullDecodedAddress()}; регион в СЭД: {sedRegionBySOATO?.ClassifName ?? "не найден"}";
            OnPropertyChanged(nameof(ApplicantInfo));
            _all = citizens;
            // Resetting the filter makes Items the full new list before any selection is made.
            Filter = null;
            // Picks the first citizen in array order whose Ves is 100 or more. If there is none,
            // the selection is null and accepting stays disabled.
            SelectedSedCitizen = citizens.FirstOrDefault(x => x.Ves >= 100);
        }
    }
}
