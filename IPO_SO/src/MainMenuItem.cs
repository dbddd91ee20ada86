/*
 * A view model for one node in the main menu tree. Each item is built from a MainMenuItemKind and
 * keeps its children in a private list mirrored into an observable collection. Its displayed Title
 * updates from three sources: count changes for its own kind, settings changes that alter the day
 * periods shown for ИСХОДЯЩИЕ and ВХОДЯЩИЕ, and, for the ВХОДЯЩИЕ_00_ДляРег kind only, the
 * downloader's received event that drives the new-items badge.
 */
using EdExtensions;
using IPO_SO_Shared;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace IPO_SO
{
    internal sealed class MainMenuItem : BaseSoViewModel
    {
        public MainMenuItemKind Kind { get; }

        public string ImagePath { get; }

        private bool _Expanded;
        public bool Expanded { get => _Expanded; set => SetPropertyCustom(ref _Expanded, value); }

        private bool _Selected;
        public bool Selected { get => _Selected; set => SetPropertyCustom(ref _Selected, value); }

        private string _Caption2;

        public string Caption2 { get => _Caption2; set => SetPropertyCustom(ref _Caption2, value); }

        private string _Caption;
        public string Caption { get => _Caption; set => SetPropertyCustom(ref _Caption, value); }

        private string _Title;
        public string Title { get => _Title; set => SetPropertyCustom(ref _Title, value); }

        private MainMenuItem _Parent;
        public MainMenuItem Parent { get => _Parent; set => SetPropertyCustom(ref _Parent, value); }

        private bool _isAvailable = false;
        public bool IsAvailable { get => _isAvailable; set => SetPropertyCustom(ref _isAvailable, value); }

        private Visibility _NewItemsAreaVisibility = Visibility.Collapsed;
        public Visibility NewItemsAreaVisibility { get => _NewItemsAreaVisibility; set => SetPropertyCustom(ref _NewItemsAreaVisibility, value); }

        private string _NewItemsCount;
        public string NewItemsCount { get => _NewItemsCount; set => SetPropertyCustom(ref _NewItemsCount, value); }

        // Дочерние эл-ты
        private List<MainMenuItem> _childs;
        /// <summary>
        /// The private list keeps every added child, so after Childs is cleared or replaced from
        /// outside, RestoreChilds rebuilds it in the order the children were added.
        /// </summary>
        public ObservableCollection<MainMenuItem> Childs { get; set; }

        public void AddChild(MainMenuItem child)
        {
            // The back-reference is set first, then the child goes into both lists; adding the
            // same child twice puts it in each list twice.
            child.Parent = this;
            _childs.Add(child);
            Childs.Add(child);
        }

        public void RestoreChilds()
        {
            Childs.Clear();
            foreach (var item in _childs)
                Childs.Add(item);
        }

        internal MainMenuItem(MainMenuItemKind kind, string imagePath, bool isAvail = true)
        {
            _childs = new List<MainMenuItem>();
            Childs = new ObservableCollection<MainMenuItem>();
            Kind = kind;
            Caption = kind.GetCaption();
            Title = kind.GetCaption();
            // imagePath is relative to the user-menu folder, so "in.png" becomes
            // /Images/UserMenu/in.png.
            ImagePath = "/Images/UserMenu/" + imagePath;
            IsAvailable = isAvail;

            Locals.OnAppealsCountChanged += Locals_OnAppealsCountChanged;
            Locals.OnSystemSettingsChanged += Locals_OnSystemSettingsChanged;

            // For ИСХОДЯЩИЕ and ВХОДЯЩИЕ this replaces the plain caption title with one carrying a
            // day period.
            ProcessTitles();

            Expanded = true;

            // Only this kind listens to the downloader singleton, and it shows the badge from the
            // start, before any count arrives.
            if (kind == MainMenuItemKind.ВХОДЯЩИЕ_00_ДляРег)
            {
                AppealsDownloaderTask.Instance.OnAppealsReceived += Instance_OnAppealsReceived;
                NewItemsAreaVisibility = Visibility.Visible;
            }
        }

        private void Instance_OnAppealsReceived(object sender, System.EventArgs e)
        {
            // Example: a total of 3 shows "+3" with the badge visible, while 0 stores "+0" but
            // hides the badge.
            if (AppealsDownloaderTask.Instance.APPEALS_TOTAL_COUNT > 0)
            {
                NewItemsCount = $"+{AppealsDownloaderTask.Instance.APPEALS_TOTAL_COUNT}";
                NewItemsAreaVisibility = Visibility.Visible;
            }
            else
            {
                NewItemsCount = $"+{AppealsDownloaderTask.Instance.APPEALS_TOTAL_COUNT}";
                NewItemsAreaVisibility = Visibility.Collapsed;
            }
        }

        private void Locals_OnSystemSettingsChanged(object sender, System.EventArgs e)
        {
            ProcessTitles();
        }
        private void ProcessTitles()
        {
            // Example: with OutsDaysPeriod set to 30, the title becomes the caption followed by
            // "[за 30 дней]".
            if (Kind == MainMenuItemKind.ИСХОДЯЩИЕ)
            {
                Title = $"{Kind.GetCaption()} [за {AppSettingsHelper.Main.OutsDaysPeriod} дней]";
            }
            else if (Kind == MainMenuItemKind.ВХОДЯЩИЕ)
            {
                Title = $"{Kind.GetCaption()} [за {AppSettingsHelper.Main.InsDaysPeriod} дней]";
            }
            else
                Title = Kind.GetCaption();
        }

        private void Locals_OnAppealsCountChanged(object sender, CountArg e)
        {
            // Only the item whose Kind matches e.Mode reacts. The count replaces any day-period
            // suffix until a settings change makes ProcessTitles run again.
            if (Kind == e.Mode)
                Title = $"{Caption} [{e.Count}]".Trim();
        }

        public override string ToString()
        {
            return Caption;
        }
    }
}
