/*
 * Shows one kind of sent appeals, taken from the constructor argument, by driving the view model
 * that the XAML sets as DataContext; the constructor gives that model a back-reference to this
 * control. Each time the control becomes visible it copies its sent kind into the model and calls
 * OnShow; when hidden it clears the model and calls Memori.ForceClean. Double-clicks on list rows
 * open the record or the file, and outside refresh requests go straight to the model.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IPO_SO_Loggers;
using IPO_SO_Shared;

namespace IPO_SO
{
  public partial class Uc_02_AppealsAllSent : UserControl, IRefreshableUserControl
  {
    #region Fields

    private readonly Vm_02_AppealsAllSent _mdl;
    private readonly SentKind _sentKind;

    #endregion

    #region Ctor

    public Uc_02_AppealsAllSent(SentKind sentKind)
    {
      InitializeComponent();
      // InitializeComponent must already have put a Vm_02_AppealsAllSent into DataContext, or this
      // cast throws.
      _mdl = (Vm_02_AppealsAllSent)DataContext;
      _mdl.owner = this;
      // The kind is only stored here; the model receives it each time the control is shown.
      _sentKind = sentKind;
    }

    #endregion

    #region RefreshDataInViewModelAsync

    public async Task RefreshDataInViewModelAsync()
    {
      await _mdl.RefreshDataAsync();
    }

    #endregion

    #region On visibility changed

    private void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // NewValue arrives boxed, so anything other than a true bool is handled as hidden.
      if ((e.NewValue is bool) && (bool)e.NewValue)
      {
        // Assigned before OnShow so that OnShow sees this control's kind.
        _mdl._sentKind = _sentKind;
        _mdl.OnShow();
      }
      else
      {
        _mdl.Clear_Mode();
        Memori.ForceClean();
      }
    }

    #endregion

    #region ListViewItem Double click

    private async void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // Rows whose content is not an OutAppealVM are ignored.
      if (sender is ListViewItem lvi && lvi.Content is OutAppealVM vm)
      {
        Notificator.ShowNotify(NotificationType.Info, "Ждите открытия РК");
        await RcViewer.ViewAsync(vm.Isn);
      }
    }

    #endregion

    #region ListView File Double click

    private async void ObrFilesListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      if (sender is ListViewItem lvi && lvi.Content is IpoRcFile_BVM fvm)
        await FileViewer.ViewFileFromSedAsync(fvm.RcIsn, fvm.FileIsn);
    }

    #endregion

    #region Clear key filter doc

    private void clearDocFilter_Click(object sender, RoutedEventArgs e)
    {
      _mdl.DocsFilter = null;
    }

    #endregion

    #region Sopr image clicked

    private void SoprImage_MouseUp(object sender, MouseButtonEventArgs e)
    {
      SoprLettersListWindow w = new SoprLettersListWindow(_mdl.SelectedDoc);
      w.ShowDialog();
    }

    #endregion

  }
}
