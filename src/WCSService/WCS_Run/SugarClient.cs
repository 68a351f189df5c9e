/*
 * Builds database access from the "sqlDatabase" connection string, which is read once from the
 * application config. GetConnection returns an already opened SqlConnection that the caller must
 * close. GetInstance builds a new SQL Server SqlSugarClient on each call.
 */
using SqlSugar;
using System.Configuration;
using System.Data.SqlClient;

namespace WCSService.WCS_Run
{
    public class SugarClient
    {
        internal static string _connectionString = ConfigurationManager.ConnectionStrings["sqlDatabase"].ConnectionString;

        public static SqlConnection GetConnection()
        {
            SqlConnection conn = new SqlConnection(_connectionString);
            conn.Open();
            return conn;
        }

        public static SqlSugarClient GetInstance()
        {
            SqlSugarClient _sqlSugar = new SqlSugarClient(new ConnectionConfig()
            {
                ConnectionString = _connectionString,
                DbType = DbType.SqlServer,
                IsAutoCloseConnection = true,
            });
            // The hook body is empty, so executing SQL is not recorded.
            _sqlSugar.Aop.OnLogExecuting = (sql, pars) =>//SQL执行中前
            {
            };
            return _sqlSugar;
        }
    }
}
