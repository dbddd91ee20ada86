/*
 * Loads reference-book rows through the provider's RowsAsync by template name and maps them to
 * ClassifItem or CitizenViewModel. The select methods then show the items in a modal WPF list and
 * return what the user picked. Load blocks the caller until the rows arrive. ClassifPicker opens a
 * WPF Window, so the select methods need a thread that can host WPF UI.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace EdDelo
{
    /// <summary>
    /// Справочники СЭД: элементы и выбор пользователем.
    /// </summary>
    public class Vocabularies
    {
        readonly BaseProvider _p;
        internal Vocabularies(BaseProvider p) { _p = p; }

        /// <summary>
        /// Runs the async query on the thread pool and blocks on Result. A failure surfaces as an
        /// AggregateException that wraps the original error.
        /// </summary>
        ClassifItem[] Load(string name, params object[] args) => Task.Run(() => _p.RowsAsync(name, args)).Result.Select(Item).ToArray();

        /// <summary>
        /// Isn prefers isnNode, then isnLclassif, then 0. An organization row {isnNode:5} gives 5,
        /// and a delivery row {isnLclassif:7} gives 7. IsNode is true only when isNode equals 1.
        /// </summary>
        static ClassifItem Item(JObject r) => new ClassifItem
        {
            Isn = r.Value<int?>("isnNode") ?? r.Value<int?>("isnLclassif") ?? 0, DCode = r.Value<string>("due"), Name = r.Value<string>("classifName"),
            UNP = r.Value<string>("inn"), BackLink = r.Value<string>("backLink") is string b ? new ClassifItem { Name = b } : null, IsNode = r.Value<int?>("isNode") == 1
        };

        /// <summary>
        /// The key is "Vocabulary" plus the enum name. On GrafProvider, a kind without a matching
        /// Queries entry throws KeyNotFoundException inside RowsAsync.
        /// </summary>
        public async Task<dynamic[]> GetClassifItemsAsync(VocabularyKind kind) => (await _p.RowsAsync("Vocabulary" + kind)).Select(Item).ToArray<dynamic>();

        /// <summary>
        /// Выбор организации; BaseGroupOnly - только группы (вершины), BaseOrgAndGroup - и организации.
        /// </summary>
        public IEnumerable<ClassifItem> Organiz_Select(ClassifSelectorOptions opts)
        {
            var items = Load("OrganizTree");
            // Only nodes are kept when ItemType is BaseGroupOnly and Select is not
            // BaseOrgAndGroup. With null opts the comparison is false, so every organization is
            // offered.
            if (opts?.ItemType == ItemTypeKind.BaseGroupOnly && opts.Select != SelectKind.BaseOrgAndGroup) items = items.Where(x => x.IsNode).ToArray();
            return ClassifPicker.Pick("Организации", items);
        }

        public IEnumerable<ClassifItem> Delivery_Select(ClassifSelectorOptions opts) => ClassifPicker.Pick("Виды доставки", Load("Delivery"));

        public IEnumerable<ClassifItem> Link_Select(ClassifSelectorOptions opts) => ClassifPicker.Pick("Типы связок", Load("Links"));
    }

    /// <summary>
    /// Граждане СЭД: поиск для выбора заявителя.
    /// </summary>
    public class MutationsCL
    {
        readonly BaseProvider _p;
        internal MutationsCL(BaseProvider p) { _p = p; }

        /// <summary>
        /// A citizen gets one address only when region.isnNode is present. Otherwise Addresses
        /// stays empty.
        /// </summary>
        async Task<CitizenViewModel[]> Search(string name, string value) => (await _p.RowsAsync(name, value)).Select(r => new CitizenViewModel
        {
            Isn = r.Value<int>("isnCitizen"), Fio = r.Value<string>("citizenSurname"), Note = r.Value<string>("note"),
            Addresses = BaseProvider.NI(r, "region.isnNode") == null ? new CitizenAddress[0] : new[] { new CitizenAddress { Region = BaseProvider.Region(r, "region") } }
        }).ToArray();

        public Task<CitizenViewModel[]> SearchCitizensByContainsSurnameAsync(string surname) => Search("CitizensBySurname", surname);

        public Task<CitizenViewModel[]> SearchCitizensByValueInFioOrNoteAsync(string value) => Search("CitizensByFioOrNote", value);
    }

    /// <summary>
    /// Окно выбора элементов справочника (модальное); отмена - пустой результат.
    /// </summary>
    static class ClassifPicker
    {
        /// <summary>
        /// Extended selection lets the user pick several items with Ctrl or Shift. OK, or a
        /// double-click with an item selected, closes the dialog with true. Closing the window by
        /// other means returns an empty array. A double-click with nothing selected sets
        /// DialogResult to false, which also closes the dialog.
        /// </summary>
        public static IEnumerable<ClassifItem> Pick(string title, ClassifItem[] items)
        {
            var list = new ListBox { ItemsSource = items, SelectionMode = SelectionMode.Extended };
            var ok = new Button { Content = "Выбрать", IsDefault = true, Margin = new Thickness(4) };
            var panel = new DockPanel();
            DockPanel.SetDock(ok, Dock.Bottom);
            panel.Children.Add(ok);
            panel.Children.Add(list);
            var w = new Window { Title = title, Content = panel, Width = 500, Height = 600, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            ok.Click += (s, e) => w.DialogResult = true;
            list.MouseDoubleClick += (s, e) => w.DialogResult = list.SelectedItem != null;
            return w.ShowDialog() == true ? list.SelectedItems.Cast<ClassifItem>().ToArray() : new ClassifItem[0];
        }
    }
}
