using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EdWpfPack {
  /// <summary>
  /// База моделей представления: уведомление об изменении свойств.
  /// </summary>
  public abstract class EdBaseViewModel : INotifyPropertyChanged {
    public event PropertyChangedEventHandler PropertyChanged;

    public virtual void OnPropertyChanged([CallerMemberName] string callerProperty = "") {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerProperty));
    }

    /// <summary>
    /// Записывает новое значение в поле и уведомляет об изменении свойства.
    /// </summary>
    protected virtual void SetPropertyCustom<T>(ref T oldValue, T newValue, [CallerMemberName] string callerProperty = "") {
      oldValue = newValue;
      OnPropertyChanged(callerProperty);
    }
  }
}
