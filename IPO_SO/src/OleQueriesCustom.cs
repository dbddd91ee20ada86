/*
 * Connects through OLE DB to the given SQL Server database with the admin credentials passed in,
 * and runs sp_password to give the target login a new password.
 */
using System.Data.OleDb;
using System.Data.Entity;

namespace IPO_SO
{
    internal static class OleQueriesCustom
    {
        public static void ChangeLoginPwd(string server,string dataBase,string adminLogin,string adminPass,string newPass,string targetLogin)
        {
            var connStr = "Data Source=" + server + "; Initial Catalog=" + dataBase + "; User Id=" + adminLogin + "; Password=" + adminPass + "; Provider=SqlOleDb";
            using (OleDbConnection conn = new OleDbConnection(connStr))
            {
                conn.Open();
                // OLE DB binds ? placeholders by position, so the order of the AddWithValue calls
                // decides the binding and the parameter names are not used. NULL stands in for the
                // old password argument.
                var sqlText = "EXECUTE sp_password NULL, ?, ?";
                OleDbCommand cmd = new OleDbCommand(sqlText, conn);
                // Null arguments are sent as empty strings.
                cmd.Parameters.AddWithValue("@new", newPass ?? string.Empty);
                cmd.Parameters.AddWithValue("@loginame", targetLogin ?? string.Empty);
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }
    }
}
