using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EdDelo;

namespace IPO_SO
{
    /// <summary>
    /// Прежние обращения заявителя в СЭД: отмеченные станут связками повторного обращения к новой РК.
    /// </summary>
    public partial class ParentDocsWindow : Window
    {
        readonly List<ParentDoc> _docs;

        /// <summary>0 - прервать регистрацию (и при закрытии окна), 1 - продолжить</summary>
        public int ButtonAction { get; private set; }

        public ParentDocsWindow(Window owner, List<ParentDoc> docs)
        {
            InitializeComponent();
            Owner = owner;
            _docs = docs ?? new List<ParentDoc>();
            docsListView.ItemsSource = _docs;
        }

        private async void Continue_Click(object sender, RoutedEventArgs e)
        {
            var isns = _docs.Where(x => x.IsChecked).Select(x => x.ISN).ToArray();
            if (isns.Length > 0)
            {
                // Вид связки - первый в справочнике с категорией "повторное обращение"
                var cat = (int)LinkCategory.Повторное_обращение;
                CitizenHelper.PovtLinkIsn = await Hatiko.CurrentProvider.ExecuteScalarAsync<int>(Hatiko.ApiKind == DeloApiKind.Direct
                    ? $"select top 1 ISN_LCLASSIF from LINK_CL where LINK_CATEGORY = {cat}"
                    : $"{{linkClsPg(first:1,filter:{{linkCategory:{{equal:{{value:{cat}}}}}}}){{items{{isnLclassif}}}}}}");
                CitizenHelper.IsnsForPovtLink = isns;
            }
            ButtonAction = 1;
            Close();
        }

        private void Stop_Click(object sender, RoutedEventArgs e) => Close();
    }
}
