/*
 * Runs any SQL text the user types against one SQL Server database and shows the first result set
 * in a grid. The constructor builds a connection string with no credentials, plus a SqlCredential.
 * Each click opens its own connection, fills a DataTable off the UI thread, binds it, and reports
 * either the row count or the error in the status label.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using EdExtensions;

namespace IPO_SO
{
    /// <summary>
    /// Мастер запросов: выполнение произвольного SQL в БД и просмотр результата
    /// </summary>
    public partial class QueryMasterForm : Window
    {
        readonly string _connStr;
        readonly SqlCredential _credential;

        /// <summary>dbKind 0 - БД ИПО_СО</summary>
        public QueryMasterForm(int dbKind, string server, string database, SecureString user, SecureString password)
        {
            InitializeComponent();
            Title += $" [{server}\\{database}]";
            _connStr = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = database }.ConnectionString;
            // SqlCredential accepts only a read-only SecureString, so a copy is sealed and the
            // caller's password stays modifiable.
            var pwd = password.Copy();
            pwd.MakeReadOnly();
            _credential = new SqlCredential(new NetworkCredential(string.Empty, user).Password, pwd);
        }

        private async void executeButton_Click(object sender, RoutedEventArgs e)
        {
            var sql = queryTextBox.Text;
            if (string.IsNullOrWhiteSpace(sql)) return;
            IsEnabled = false;
            try
            {
                var dt = new DataTable();
                using (var cn = new SqlConnection(_connStr, _credential))
                using (var da = new SqlDataAdapter(sql, cn))
                    await Task.Run(() => da.Fill(dt));
                resultDataGrid.ItemsSource = dt.DefaultView;
                statusLabel.Content = $"Выполнено. Строк: {dt.Rows.Count}";
            }
            catch (Exception ex)
            {
                statusLabel.Content = ex.GetRootMessage();
            }
            IsEnabled = true;
        }
    }
}
