/*
 * Creates a new, unopened SqlConnection from the "connStr" entry in the application config each
 * time getConn is called.
 */
using System.Data.SqlClient;

namespace Socket测试工具
{
    public class SqlConnect
    {
        private static string connectString = System.Configuration.ConfigurationManager.ConnectionStrings["connStr"].ConnectionString;

        public static SqlConnection getConn()
        {
            SqlConnection conn = new SqlConnection(connectString);
            return conn;
        }
    }
}
