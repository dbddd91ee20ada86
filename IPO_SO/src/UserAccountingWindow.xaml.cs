/*
 * Lists the non-deleted users of one organization, or of all organizations when org is null,
 * ordered by organization name and full name. Each row shows the user's latest recorded activity
 * and online state, and the title shows the totals.
 */
using System.Data.Entity;
using System.Linq;
using System.Windows;
using IPO_SO_Persistent;

namespace IPO_SO
{
    /// <summary>
    /// Учёт пользователей: активные пользователи организации (или всех организаций) и их последняя активность
    /// </summary>
    public partial class UserAccountingWindow : Window
    {
        internal UserAccountingWindow(IpoOrgVm org)
        {
            InitializeComponent();
            Owner = MyMainWindow.Instance;
            using (var db = DCC.Get())
            {
                // OwnerOrg is loaded eagerly because it is read again after the users are
                // materialized.
                var users = db.DB_IpoUsers.Include(nameof(DB_IpoUser.OwnerOrg)).Where(x => !x.IsDeleted);
                if (org != null) users = users.Where(x => x.OwnerOrg.Id == org.Id);
                // All activity rows are read once and then matched to each user in memory.
                var acts = db.Table_IPO_Users_Activities.ToArray();
                var rows = users.OrderBy(x => x.OwnerOrg.OrgName).ThenBy(x => x.FIO).ToArray().Select(u =>
                {
                    // Takes the newest record by LastActivity. Users with no record get empty
                    // columns and are shown offline without calling IsUserOnline.
                    var a = acts.Where(x => x.UserId == u.Id).OrderByDescending(x => x.LastActivity).FirstOrDefault();
                    return new
                    {
                        Организация = u.OwnerOrg.OrgName,
                        ФИО = u.FIO,
                        Логин = u.Login,
                        Компьютер = a?.Host,
                        Пользователь_Windows = a?.WindowsLogin,
                        Последняя_активность = a?.LastActivity,
                        В_сети = a != null && UserActivitySpy.IsUserOnline(db, u.Id),
                    };
                }).ToArray();
                usersDataGrid.ItemsSource = rows;
                titleLabel.Content = $"{org?.Name ?? "Все организации"}: активных пользователей {rows.Length}, в сети {rows.Count(x => x.В_сети)}";
            }
        }
    }
}
