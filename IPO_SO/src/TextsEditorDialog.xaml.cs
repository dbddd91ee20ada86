/*
 * A WPF dialog for choosing one text of a given kind for the current user's organization, and for
 * adding, editing, deleting and marking a default among those texts. The window constructor takes
 * the view model from DataContext and hands it the card and text kind. On Loaded, InitDB opens the
 * database context and Init fills MainList, so InitDB must run before Init or any command, because
 * every one of them uses _db. On an accepted close the chosen text is linked to the card through
 * OutAppealTextLinkRepo.SetText, and on any close that is not cancelled the context is disposed.
 */
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using EdExtensions;
using EdWpfPack;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using LinqKit;

namespace IPO_SO
{
	public partial class TextsEditorDialog : Window
	{
		private readonly TextsEditorDialogViewModel _vm;
		/// <summary>
		/// Takes the card ISN and the text kind; the view model only receives them after
		/// InitializeComponent has created it as the DataContext.
		/// </summary>
		public TextsEditorDialog( int rcIsn, TextKind tk )
		{
			InitializeComponent();

			// The cast throws if the DataContext created by the XAML is of another type, and it
			// yields null if there is no DataContext.
			_vm = (TextsEditorDialogViewModel) DataContext;
			_vm.RcIsn = rcIsn;
			_vm.TK = tk;
		}
		private void Window_Loaded( object sender, RoutedEventArgs e )
		{
			// With no view model there is nothing to load, so the list stays empty.
			if( _vm is null ) return;

			mainListBox.Focus();
			_vm.InitDB();
			_vm.Init();
		}
		private void acceptButton_Click( object sender, RoutedEventArgs e )
		{
			DialogResult = true;
		}
		private void Window_Closing( object sender, System.ComponentModel.CancelEventArgs e )
		{
			// Closing runs for both accept and cancel, but only an accepted dialog stores the
			// selection.
			if( DialogResult.GetValueOrDefault() )
			{
				if( _vm.SelectedItem is null )
				{
					"Выберите элемент".ShowStop();
					// Cancelling the close keeps the dialog open so the user can still pick an
					// item.
					e.Cancel = true;
					return;
				}

				_vm.ApplyCurrent();
			}
			// After this the view model must not use _db again.
			_vm._db.Dispose();
		}
	}

	public sealed class TextsEditorDialogViewModel : EdBaseViewModel
	{
		private string _Caption   = string.Empty;
		public string Caption
		{
			get      => _Caption;
			set { SetPropertyCustom( ref _Caption , value ); }
		}

		public ObservableCollection < DB_OutAppealText > MainList     { get; set; } = new ObservableCollection < DB_OutAppealText >();
		public TextsEditorDialogViewModel()
		{
			AddItemCommand      = new EdRelayCommand( x => AddItem() );
			EditItemCommand     = new EdRelayCommand( x => EditItem()     ,x => SelectedItem != null );
			DeleteItemCommand   = new EdRelayCommand( x => DeleteItem()   ,x => SelectedItem != null );
			MarkAsDefaultCommand= new EdRelayCommand( x => MarkAsDefault(),x => SelectedItem != null );
		}

		private DB_OutAppealText _SelectedItem;
		public DB_OutAppealText SelectedItem
		{
			get      => _SelectedItem;
			set { SetPropertyCustom( ref _SelectedItem , value ); }
		}

		private string _ItemsCountStr;
		public string ItemsCountStr
		{
			get      => _ItemsCountStr;
			set { SetPropertyCustom( ref _ItemsCountStr , value ); }
		}
		/// <summary>
		/// For example, three texts give "Элементов: 3".
		/// </summary>
		private void SetItemsCountStr() { ItemsCountStr = $"Элементов: {MainList.Count}"; }

		internal IpoContext    _db;
		internal void InitDB()
		{
			_db = DCC.Get();
		}

		public          int      RcIsn;
		public TextKind TK;

		public System.Windows.Input.ICommand AddItemCommand      { get; }
		public System.Windows.Input.ICommand EditItemCommand     { get; }
		public System.Windows.Input.ICommand DeleteItemCommand   { get; }
		public System.Windows.Input.ICommand MarkAsDefaultCommand{ get; }

		private void AddItem()
		{
			var dlg = new TextEditorDialog(null);
			if( dlg.ShowDialog().GetValueOrDefault() )
			{
				// The new text is saved before it joins MainList, so the list shows only stored
				// rows.
				var s = _db.CreateInContext < DB_OutAppealText >();
				s.Value = dlg.mainTextBox.Text;
				s.TextKind = TK;
				s.OrgId = AppVariables.CurrentUserOrgId;

				_db.SaveChanges();

				MainList.Add( s );
				SetItemsCountStr();
				// The new item was appended, so it is the last one and becomes the selection.
				SelectedItem = MainList.LastOrDefault();
			}
		}

		private void EditItem()
		{
			// The Id is kept because Init clears MainList and moves the selection to the default
			// text, and it is used afterwards to select the edited text again.
			var id = SelectedItem?.Id;

			var dlg = new TextEditorDialog(SelectedItem.Value);
			if( dlg.ShowDialog().GetValueOrDefault() )
			{
				SelectedItem.Value = dlg.mainTextBox.Text;
				_db.SaveChanges();
				Init();

				if( id.HasValue ) SelectedItem = MainList.FirstOrDefault( x => x.Id == id.Value );
			}
		}

		private void DeleteItem() { if( "Удалить?".IsAgree() ) _DeleteItem(); }
		private void _DeleteItem()
		{
			var lastSelectedTextId = SelectedItem.Id;

			// First throws if no stored row has this Id.
			var s = _db.Table_OutAppealsTexts.First( x => x.Id == SelectedItem.Id );
			s.IsDeleted = true;
			_db.SaveChanges();

			MainList.Remove(SelectedItem);

			// The query runs only when ForEach enumerates it.
			var  links = _db.Table_OutAppealsTextsLinks.Where( x => x.TextKind_Id == lastSelectedTextId ); // выборка всех записей линков с удаляемы текстом
			// The search runs after the removal, so the deleted text can never be its own
			// replacement. If no remaining text is the default, the links keep pointing at the
			// deleted text.
			var currentDefaultText = MainList.FirstOrDefault( x => x.IsDefault );
			if( currentDefaultText != null )
			{
				links.ForEach( x => x.TextKind_Id = currentDefaultText.Id ); // меняем во всех линках удаляемый ТекстID на Defaultный TextID
				_db.SaveChanges();
			}

			SelectedItem = null;
			SetItemsCountStr();
		}

		/// <summary>
		/// This needs a selected item, which Window_Closing checks before it calls this.
		/// </summary>
		public void ApplyCurrent() { OutAppealTextLinkRepo.SetText( _db, RcIsn, TK, SelectedItem.Id ); }

		private void MarkAsDefault()
		{
			// выбираются все записи по виду текста
			var list = _db.Table_OutAppealsTexts.Where( x => x.TextKind == SelectedItem.TextKind && x.OrgId == AppVariables.CurrentUserOrgId );

			// The flag is cleared on every text of this kind in the organization, including
			// deleted ones, so at most one text stays marked.
			list.ForEach(x => x.IsDefault = false);
			SelectedItem.IsDefault = true;
			_db.SaveChanges();

			// The reload selects the default text, which is now the one just marked.
			Init();
		}

		public void Init()
		{
			MainList.Clear();

			Caption = TK.GetDescription();

			var  ads = _db.Table_OutAppealsTexts.Where( x => x.TextKind == TK && x.IsDeleted == false && x.OrgId == AppVariables.CurrentUserOrgId ).ToArray();
			foreach( var ad in ads ) { MainList.Add( ad ); }
			// An empty name raises change notification for all properties at once.
			OnPropertyChanged( string.Empty );

			// The default text is chosen first, then the first item, and the selection is null
			// when the list is empty.
			SelectedItem = MainList.FirstOrDefault( x => x.IsDefault )
						?? MainList.FirstOrDefault();
			SetItemsCountStr();
		}
	}
}
