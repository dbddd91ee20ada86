/*
 * Keeps one "actual stream owner" row per organisation in Table_Owners_Stream_Actual, naming the
 * user and host that hold it, and reports the holder through AppVariables. TryMarkMeAsActual
 * claims the row for the current user and machine when the row is missing, already ours, or held
 * by a host with no open SQL Server session on the configured database. NotifyActual reads the row
 * and publishes the owner only while that owner is on this machine or counted online by
 * UsersActivitiesRepo. DeleteMyActualStreamOwner drops the current user's rows and prunes rows of
 * users who are offline and deleted. All of them take the user, organisation and connection string
 * from AppVariables.
 */
using EdExtensions;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;

namespace IPO_SO
{
    internal static class StreamOwnersRepo
    {
        //----------------------------------------------------------------------
        public static void NotifyActual()
        {
            // Without an active connection string nothing is read, and the published owner is left
            // as it was.
            if (string.IsNullOrEmpty(AppVariables.ActiveIpoConnectionString)) return;

            using (var cx = DCC.Get())
            {
                // Only the first row for the current organisation is used, and only three columns
                // are projected instead of the whole entity.
                var act = cx.Table_Owners_Stream_Actual.Where(a => a.OrgId == AppVariables.CurrentUserOrgId).Select(a => new { a.UserId, a.Host, a.OrgId }).FirstOrDefault();                
                if (act != null)
                {
                    // OwnerOrg is included because both publishing calls below read
                    // owner.OwnerOrg.OrgName.
                    var owner = cx.DB_IpoUsers.Include("OwnerOrg").FirstOrDefault(x => x.Id == act.UserId);
                    // A row held from this machine is published without the online check; the host
                    // comparison ignores case.
                    if (EdExtensions.Exts_String.EqualsIgnoreCase(act.Host, Environment.MachineName))
                    {
                        AppVariables.UpdateStreamOwnerChanged(owner.FIO, act.Host, owner.OwnerOrg.OrgName);
                    }
                    else
                    {
                        // Passing null makes IsUserOnline use the active connection string, and
                        // the host it reports is discarded.
                        var isOnline = UsersActivitiesRepo.IsUserOnline(null, act.UserId, out _);
                        // An owner whose last activity is stale is published as no owner, with all
                        // three values null.
                        if(isOnline)
                            AppVariables.UpdateStreamOwnerChanged(owner.FIO, act.Host, owner.OwnerOrg.OrgName);
                        else
                            AppVariables.UpdateStreamOwnerChanged(null, null, null);
                    }
                }
                else
                    AppVariables.UpdateStreamOwnerChanged(null, null, null);


            }
        }
        //----------------------------------------------------------------------
        public static bool TryMarkMeAsActual()
        {
            // Only a duplicate-key failure on IX_OrgId is turned into false; any other update
            // failure is rethrown.
            try
            {
                using (var cx = DCC.Get())
                {
                    //ищем запись по организации, для которой мы выбрали папки для стримовладельцев
                    var stream = cx.Table_Owners_Stream_Actual.Where(x => x.OrgId == AppVariables.CurrentUserOrgId).FirstOrDefault();
                    // No row for the organisation yet, so one is inserted claiming it. If another
                    // client inserts first, SaveChanges fails on IX_OrgId and the catch returns
                    // false.
                    if (stream == null)
                    {
                        //создаем запись пользователя, для которой выбраны папки стримовладельцев
                        var newStream = cx.CreateInContext<DB_OwnerStreamActual>();
                        newStream.OrgId = AppVariables.CurrentUserOrgId;
                        newStream.UserId = AppVariables.CurrentUserId;
                        newStream.Host = Environment.MachineName;
                        cx.Table_Owners_Stream_Actual.Add(newStream);
                        cx.SaveChanges();

                        return true;
                    }
                    else
                    {
                        //запись уже с нашим userId и нашим хостом
                        if (stream.UserId == AppVariables.CurrentUserId && EdExtensions.Exts_String.EqualsIgnoreCase(stream.Host, Environment.MachineName)) 
                            return true;
                        //проверить активен ли пользователь
                        if (IsUserActive(stream.Host))
                        {
                            // Another host still has a live session on the database, so the claim
                            // is refused and the row is left alone.
                            return false;
                        }
                        else
                        {
                            //перезапись разрешена
                            stream.OrgId = AppVariables.CurrentUserOrgId;
                            // The existing row is taken over in place, so only its user and host
                            // change.
                            stream.UserId = AppVariables.CurrentUserId;
                            stream.Host = Environment.MachineName;
                            cx.SaveChanges();

                            return true;
                        }
                    }
                }

            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException dbuex)
            {
                // The root message is matched against the index name to tell a duplicate
                // organisation row apart from other update failures.
                var err = dbuex.GetRootMessage();
                //тут ошибка дубликата ключа
                if (err.ContainsIgnoreCase("IX_OrgId"))
                {
                    return false;
                }

                throw;
            }
        }
        //----------------------------------------------------------------------
        static bool IsUserActive(string host)
        {
            // Reports whether SQL Server lists a session from the given host on the configured
            // database. The host match ignores case, and the first hit ends the scan.
            bool res = false;

            using (var cx = new SqlConnection(AppVariables.ActiveIpoConnectionString))
            {
                cx.Open();
                // DB_ID turns the configured database name into its id. For an unknown name it
                // returns NULL, which reaches the second query as DBNull, and then no session row
                // matches.
                var sc0 = new SqlCommand("SELECT DB_ID(@dbName) AS [Database ID];", cx);
                sc0.Parameters.AddWithValue("@dbName", AppSettingsHelper.Main.Connections.IpoDatabase ?? string.Empty);

                var dbId = sc0.ExecuteScalar();
                var cmdText = "select * from sys.dm_exec_sessions where login_name=@loginName and database_id=@dbId";

                var sc = new SqlCommand(cmdText, cx);
                sc.Parameters.AddWithValue("@loginName", AppSettingsHelper.Main.Connections.IpoDatabase ?? string.Empty);
                sc.Parameters.AddWithValue("@dbId", dbId ?? DBNull.Value);
                var dr = sc.ExecuteReader();
                while(dr.Read())
                {
                    var hostName = dr["host_name"].ToString();
                    if(hostName.EqualsIgnoreCase(host))
                    {
                        res = true;
                        break;
                    }
                }

                // The reader is closed before the connection is disposed at the end of the using
                // block.
                dr.Close();
            }

            return res;
        }
        //----------------------------------------------------------------------
        public static void DeleteMyActualStreamOwner()
        {
            // Every failure is logged and swallowed, so callers never get an exception from this
            // method.
            try
            {
                if(string.IsNullOrEmpty(AppVariables.ActiveIpoConnectionString)) return;

                using (var cx = DCC.Get())
                {
                    // Raw SQL removes every row of the current user in one statement, with {0}
                    // sent as a parameter. This runs before the remaining rows are loaded.
                    var cmdText = "delete from owner_stream_actual where UserId={0}";
                    cx.Database.ExecuteSqlCommand(cmdText, AppVariables.CurrentUserId);

                    // Rows are loaded after the delete, so the current user's own rows are no
                    // longer in this list.
                    var actualStreamOwners = cx.Table_Owners_Stream_Actual.ToArray();
                    var deletedUsers = cx.DB_IpoUsers.Where(x => x.IsDeleted == true).ToArray();
                    foreach (var asoItem in actualStreamOwners)
                    {
                        // A row is removed only when its user is both offline and marked deleted.
                        // Offline users who still exist keep their claim.
                        var isOnline = UsersActivitiesRepo.IsUserOnline(null, asoItem.UserId, out _);
                        if (!isOnline)
                        {
                            //проверка, пользователя удалили из списка пользователей или нет
                            if (deletedUsers.Any(x => x.Id == asoItem.UserId))
                            {
                                cx.Table_Owners_Stream_Actual.Remove(asoItem);
                                // Changes are saved once per removed row, not in a single batch.
                                cx.SaveChanges();
                            }
                        }
                    }

                }
            }
            catch(Exception ex)
            {
                IPO_SO_Loggers.Trace__Logger.Instance.Write(ex, "DeleteMyActualStreamOwner");
            }
        }
        //----------------------------------------------------------------------
    }
}
