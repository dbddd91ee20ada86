// Заглушка библиотеки Xceed.Wpf.Toolkit, написанная по Uc_999_Adminka.xaml (IPO_SO): кнопка,
// открывающая под собой всплывающую панель с DropDownContent.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Shows DropDownContent in a popup under the button; the popup's open state is bound two-way
    /// to IsChecked, so clicking toggles it.
    /// </summary>
    public class DropDownButton : ToggleButton
    {
        private readonly ContentPresenter _presenter = new ContentPresenter();

        public DropDownButton()
        {
            var popup = new Popup
            {
                PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false,
                Child = new Border { Background = SystemColors.WindowBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1), Child = _presenter }
            };
            popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsChecked)) { Source = this, Mode = BindingMode.TwoWay });
            // Логический потомок кнопки: панель наследует её DataContext
            AddLogicalChild(popup);
        }

        public object DropDownContent
        {
            get => _presenter.Content;
            set => _presenter.Content = value;
        }
    }
}
