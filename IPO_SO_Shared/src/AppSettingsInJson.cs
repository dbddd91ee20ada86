using EdExtensions;
using System;

namespace IPO_SO_Shared {
  /// <summary>
  /// Способ подключения к СЭД
  /// </summary>
  public enum DbApi {
    Direct,
    Graf
  }

  /// <summary>
  /// Настройки приложения в Settings.json (читает и пишет AppSettingsHelper)
  /// </summary>
  public sealed class AppSettingsInJson {
    /// <summary>
    /// подключения к БД СЭД и ИПО
    /// </summary>
    public AppSettingsConnections Connections { get; set; } = new AppSettingsConnections();

    public double AppFontSize { get; set; } = 12;
    public string AppFontName { get; set; }
    public bool CheckForUpdates { get; set; } = true;
    /// <summary>
    /// папка корпоративных обновлений; пусто - обновления с сервера разработчика
    /// </summary>
    public string CorporateUpdatePath { get; set; }
    /// <summary>
    /// за сколько дней показывать входящие/исходящие
    /// </summary>
    public int InsDaysPeriod { get; set; } = 30;
    public int OutsDaysPeriod { get; set; } = 30;
    /// <summary>
    /// способ подключения к СЭД; null - еще не выбран
    /// </summary>
    public DbApi? SedIsGrafApi { get; set; }

    #region ЭЦП
    public bool EDS_CheckSosOnStart { get; set; }
    public bool EDS_DenySendSigns { get; set; }
    public bool EDS_VerifyIncoming { get; set; }
    public bool EDS_VerifyOutgoing { get; set; }
    public bool EDS_SendOnlyExactEdsKind { get; set; }
    /// <summary>
    /// вид ЭЦП исходящих (3 - любой)
    /// </summary>
    public int EDS_OutSignKindIsn { get; set; }
    public int EDS_SignKindToSedIsn { get; set; }
    #endregion

    /// <summary>
    /// Если способ подключения к СЭД не выбран - спрашиваем и сохраняем; отказ - исключение
    /// </summary>
    public void AskToGraf() {
      if (SedIsGrafApi != null) return;
      var answer = EdMessa.AskYesNoCancel("Подключаться к СЭД через Graf API?\r\n(Нет - напрямую к базе данных СЭД)");
      if (answer == System.Windows.Forms.DialogResult.Cancel)
        throw new OperationCanceledException(nameof(AskToGraf));
      SedIsGrafApi = answer == System.Windows.Forms.DialogResult.Yes ? DbApi.Graf : DbApi.Direct;
      AppSettingsHelper.SaveToFile(this);
    }

    /// <summary>
    /// Подключения без секции в файле получают пустые значения
    /// </summary>
    public void Blank() {
      if (Connections == null) Connections = new AppSettingsConnections();
    }
  }
}
