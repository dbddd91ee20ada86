/*
 * Base view models for the settings UI. The first exposes a visibility that shows developer-only
 * elements when AppVariables.DevMode is set. The second adds a changed flag, which
 * SetPropertyCustom raises, and a per-field error dictionary whose count drives
 * IsHaveValidationErrors.
 */
using EdExtensions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace IPO_SO_Shared {
  public abstract class BaseSoViewModel : EdWpfPack.EdBaseViewModel {

    #region ------------------------ for settings
    [JsonIgnore]
    public Visibility VisForDevMode => AppVariables.DevMode ? Visibility.Visible : Visibility.Collapsed;

    #endregion ------------------------ for settings



  }

  public abstract class BaseBindableViewModelTier2 : BaseSoViewModel {

    /// <summary>
    /// флаг наличия изменений в данных ui-элемента
    /// </summary>
    bool _Changed = false;

    [JsonIgnore]
    public bool Changed => _Changed;

    /// <summary>
    /// The object is marked changed only when the value really differs, but the value is assigned
    /// and PropertyChanged is raised every time; the flag stays set until DropChanged, even if the
    /// old value is later restored.
    /// </summary>
    protected override void SetPropertyCustom<T>(ref T oldValue, T newValue, [CallerMemberName] string callerProperty = "") {
      if (!Equals(newValue, oldValue)) { _Changed = true; }
      oldValue = newValue;
      OnPropertyChanged(callerProperty);
    }

    public void DropChanged() {
      _Changed = false;
    }

    [JsonIgnore]
    public bool IsHaveValidationErrors {
      get {
        return (_validationErrors.Count > 0);
      }
    }

    protected Dictionary<string, string> _validationErrors = new Dictionary<string, string>();

    #region --------------- добавляем/удаляем ошибки в словаре по имени поля с которым она работает
    /// <summary>
    /// The first message stored for a name is kept, and a later add for the same name is ignored
    /// until that name is removed.
    /// </summary>
    protected void AddValidationError(string name, string message) {
      if (!_validationErrors.ContainsKey(name)) {
        _validationErrors.Add(name, message);
      }
    }

    protected void RemoveValidationError(string name) {
      if (_validationErrors.ContainsKey(name)) {
        _validationErrors.Remove(name);
      }
    }
    #endregion





    #region Implementation of IDataErrorInfo

    [JsonIgnore]
    public string Error {
      get { return null; }
    }

    public virtual string this[string columnName] {
      get { return null; }
    }
    #endregion
  }

}
