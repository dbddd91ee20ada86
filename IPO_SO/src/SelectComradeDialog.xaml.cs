/*
 * A dialog owned by the main window that fills its view model from the given individual data,
 * region and citizen list, and closes with the result of an awaited update when Accept is clicked.
 */
using IPO_SO_Loggers;
using VeldeLin;
using System;
using System.Windows;
using System.Windows.Controls;
using EdDelo;
using EdExtensions;

namespace IPO_SO
  {
  public partial class SelectComradeDialog : Window
    {
    readonly SelectComradeDialog_VM _vm;

    readonly SO_IndividualDetailsData _idd;
    readonly SO_LegalEntityDetailsData _led;
    readonly DpRegion _sedRegionBySOATO;

    public int SelectedIsn { get; private set; }

    public SelectComradeDialog(SO_IndividualDetailsData idd, SO_LegalEntityDetailsData led, DpRegion sedRegionBySOATO, CitizenViewModel[] citizens)
      {
      InitializeComponent();

      // Returning here leaves the stored fields and the view model unset.
      if (Statiko.IsRunning == false) return;

      this.Owner = MyMainWindow.Instance;

      _idd = idd;
      _led = led;
      _sedRegionBySOATO = sedRegionBySOATO;

      // The cast throws unless DataContext is a SelectComradeDialog_VM.
      _vm = (SelectComradeDialog_VM)this.DataContext;
      _vm.IsFormEnabled = true;

     _vm.SetItems(idd, sedRegionBySOATO, citizens);
      }

    private async void acceptBtn_Click(object sender, RoutedEventArgs e)
      {
      bool dr = false;

      // The form is disabled before the await and re-enabled after the catch, so a failed update
      // still restores it.
      _vm.IsFormEnabled = false;
      _vm.pbii = true;
      try
        {
        dr = await UpdateCitizenSoatoAsync();
        }
      catch (Exception ex)
        {
        // The message is logged and shown, and dr stays false.
        var m = "Выбор гражданина из СЭД:\r\n\r\n" + ex.GetRootMessage();
        Trace__Logger.Instance.Write(m, nameof(acceptBtn_Click));
        EdMessa.ShowError(m, "Ошибка");
        }
      _vm.IsFormEnabled = true;
      _vm.pbii = false;

      // Setting DialogResult closes the dialog even after a failure; dr stays false when
      // UpdateCitizenSoatoAsync throws.
      this.DialogResult = dr;
      }

    }

  }
