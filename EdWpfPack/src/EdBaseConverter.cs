/*
 * Base for one-way WPF binding converters: subclasses supply Convert, and ConvertBack throws
 * NotSupportedException unless a subclass overrides it.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EdWpfPack {
  /// <summary>
  /// База односторонних конвертеров привязки.
  /// </summary>
  public abstract class EdBaseConverter : IValueConverter {
    public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

    public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      throw new NotSupportedException();
    }
  }
}
