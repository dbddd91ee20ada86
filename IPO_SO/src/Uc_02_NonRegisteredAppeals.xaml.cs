/*
 * Shows the incoming appeals that are not registered, together with the transmittal letters and
 * files of the selected appeal. The control takes its view model from DataContext. It refreshes
 * the view model when the control becomes visible, and clears the view model's mode when the
 * control is hidden. RefreshDataAsync loads SourceDataList, and the Busy flag blocks overlapping
 * loads. Filtrate then builds MainDocsList from DocsFilter, reports the count through Locals and
 * calls ProcessTitles to update the header counts. The OnPropertyChanged override re-runs Filtrate
 * when the filter changes and ProcessTitles when the selection changes.
 */
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ListView= System.Windows.Controls.ListView;
using EdExtensions;
using EdWpfPack;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;

namespace IPO_SO
{
	/// <summary>Interaction logic for Uc_02_NonRegisteredAppeals.xaml</summary>
    public partial class Uc_02_NonRegisteredAppeals : UserControl, ICanLeave, IRefreshableUserControl
	{
		private readonly Vm_02_NonRegisteredAppeals _mdl;
		public Uc_02_NonRegisteredAppeals()
		{
			InitializeComponent();
			_mdl = (Vm_02_NonRegisteredAppeals) DataContext;
		}

		public async Task RefreshDataInViewModelAsync() => await _mdl.RefreshDataAsync();

		private void VisibilityChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			// NewValue holds the new visibility, so true means the control was just shown.
			if( (bool) e.NewValue )
				 _mdl.OnShow();
			else
			{
				_mdl.Clear_Mode();
				Memori.ForceClean();
			}
		}

		public bool CanLeaveMode( out string denyReason ) => _mdl.CanLeaveMode( out denyReason );

		//CALL ListView - List of IN-appeals
		private void ObrListView_MouseDoubleClick( object sender , MouseButtonEventArgs e ) { }
		private void ObrFilesListView_MouseDoubleClick( object sender , MouseButtonEventArgs e )
		{
			var li = sender as ListViewItem;
			// Only list items whose content implements IFileViewModel open a file, and any other
			// item is ignored.
			if( li?.Content is IFileViewModel f ) FileViewer.ViewFileFromIpo( f.Id );
		}

		private void clearDocFilter_Click( object sender, RoutedEventArgs e ) { _mdl.DocsFilter = null; }

		private void IsControlImage_MouseUp( object sender , MouseButtonEventArgs e )
		{
            // SelectedDoc is used without a null check, so an appeal must be selected here.
            var w = new ControlOrgsListWindow( _mdl.SelectedDoc.Id,_mdl.SelectedDoc.IdentificationNumber );
            w.ShowDialog();
		}
	}

	internal sealed class Vm_02_NonRegisteredAppeals : BaseDataMode < InAppealVM >, IOnShow, IRefreshableViewModel
	{
		public Vm_02_NonRegisteredAppeals()
		{
			// The command is enabled only when a file is selected and that file has a non-empty
			// Signer.
			VerifyFileEdsCommand = new EdRelayCommand( x => VerifyFileEds(), x => SelectedDoc?.SelectedFile != null && !string.IsNullOrEmpty(SelectedDoc?.SelectedFile?.Signer) );
		}

        /// <summary>
        /// Errors from the load are caught inside RefreshDataAsync, so none escapes this async void
        /// method.
        /// </summary>
        public async void OnShow() { await RefreshDataAsync(); }

        //RefreshData button
        private System.Windows.Input.ICommand _RefreshDataCommand;
        /// <summary>
        /// The command is created once, on first access, and is disabled while a load is running.
        /// </summary>
        public  System.Windows.Input.ICommand  RefreshDataCommand => _RefreshDataCommand ?? ( _RefreshDataCommand = new EdRelayCommand( async x => await RefreshDataAsync() , x => !Busy ) );

        private System.Windows.Input.ICommand _ViewPacketCommand;
        public  System.Windows.Input.ICommand  ViewPacketCommand => _ViewPacketCommand ?? ( _ViewPacketCommand = new EdRelayCommand( x => PacketViewerWindow.ShowFor( SelectedDoc ) , x => SelectedDoc != null ) );

        // The filter text and the selection change what is listed and counted.
        public override void OnPropertyChanged( [System.Runtime.CompilerServices.CallerMemberName] string callerProperty = "" )
        {
            base.OnPropertyChanged( callerProperty );
            // Filtrate also calls ProcessTitles, so a filter change refreshes the titles as well.
            if( callerProperty == nameof(DocsFilter) ) Filtrate();
            else if( callerProperty == nameof(SelectedDoc) ) ProcessTitles();
        }

        //RefreshDataAsync - получение обращений для 2-1
        public async Task RefreshDataAsync()
		{
			// A refresh requested while another is in progress returns at once and does nothing.
			if( Busy ) return;
			Busy = true;

			try
			{
                // The list is reset first, so an unready DCC or a failed load leaves an empty list
                // instead of old data.
                SourceDataList = new InAppealVM[0];
				if( DCC.IsReady() ) //Если програма не была настроена, здесь будет ошибка
					using( DCC.Get() )
                        SourceDataList = await InAppealsRepo.GetFor_06_NonRegAppealsAsync();

				// Also on an empty result, so MainDocsList, the count notice and the titles are
				// cleared.
				Filtrate();
			}
			catch( System.Exception ex )
			{
				IPO_SO_Loggers.Trace__Logger.Instance.Write( ex , nameof(RefreshDataAsync) );
				ex.ShowError( "Ошибка" );
			}
			// Busy is cleared after a successful load and after a caught error alike.
			Busy = false;
		}

        /// <summary> Converts SourceDataList into MainDocsList using DocsFilter. Executes after RefreshDataAsync.</summary>
		protected override void Filtrate()
        {
            MainDocsList.Clear();
            for (var i = 0; i < SourceDataList.Length; i++)
            {
                var s = SourceDataList[i];
                // An empty or null filter keeps every appeal.
                if (string.IsNullOrEmpty(DocsFilter)) MainDocsList.Add(s);
                else
                {
                    // Terms are joined with '+' and all of them must match. For example, "ООО+12"
                    // keeps an appeal only if "ООО" and "12" are each found in either its
                    // SenderName or its IdentificationNumber.
                    var terms = DocsFilter.Split('+');
                    byte trueAmount = 0;
                    foreach (var term in terms)
                    {
                        if (s.SenderName.ContainsIgnoreCase(term) || s.IdentificationNumber.ContainsIgnoreCase(term)) trueAmount++;
                    }
                    if (trueAmount == terms.Length) MainDocsList.Add(s);
                }
            }

            // The count reported here is the number of appeals after filtering, not the number
            // loaded.
            Locals.NotifyOnAppealsCountChanged(new CountArg(MainMenuItemKind.ВХОДЯЩИЕ_02_Оставл,MainDocsList.Count));
            ProcessTitles();
		}

		private string _SoprTitle = "СОПРОВОДИТЕЛЬНЫЕ ПИСЬМА [0]";
		public string SoprTitle
		{
			get      => _SoprTitle ;
			set { SetPropertyCustom( ref _SoprTitle , value ); }
		}

		private string _FilTitle = "ФАЙЛЫ [0]";
		public string FilTitle
		{
			get      => _FilTitle ;
			set { SetPropertyCustom( ref _FilTitle , value ); }
		}

		public void ProcessTitles()
		{
			DocTitle = $"ВСЕГО ДЛЯ ОТПРАВКИ [{MainDocsList.Count}]";

			// FirstOrDefault returns null for no selected appeal, a null collection or an empty
			// collection, and all three give a count of 0. For example, two letters give "[2]".
			if( SelectedDoc?.TransmittalLetters?.FirstOrDefault() == null )
				SoprTitle = $"СОПРОВОДИТЕЛЬНЫЕ ПИСЬМА [{0}]";
			else
			{
				SoprTitle = $"СОПРОВОДИТЕЛЬНЫЕ ПИСЬМА [{SelectedDoc.TransmittalLetters.Count}]";
			}

			if( SelectedDoc?.Files?.FirstOrDefault() == null )
				FilTitle = $"ФАЙЛЫ [{0}]";
			else
			{
				FilTitle = $"ФАЙЛЫ [{SelectedDoc.Files.Count}]";
			}
		}

		public void Clear_Mode()
		{
            // Only the base class state is reset here.
            Clear_BDM();
		}

        /// <summary>
        /// This needs a selected appeal and a selected file, which the command's enable check
        /// already requires.
        /// </summary>
        protected override void VerifyFileEds() { InEdsVerifier.VerifyByUserClick( SelectedDoc.SelectedFile ); }
    }
}
