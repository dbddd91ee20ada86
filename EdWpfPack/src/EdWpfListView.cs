using System.Windows.Controls;

namespace EdWpfPack {
  /// <summary>
  /// ListView, который после обновления списка показывает выбранный элемент.
  /// </summary>
  public class EdWpfListView : ListView {
    /// <summary>
    /// Прокручивает список к выбранному элементу, а без выбора выбирает первый.
    /// </summary>
    public void Cus_SelectItemInList() {
      if (Items.Count == 0) return;
      if (SelectedItem == null) SelectedIndex = 0;
      ScrollIntoView(SelectedItem);
    }
  }
}
