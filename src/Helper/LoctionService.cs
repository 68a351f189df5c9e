/*
 * Reads and updates rows of the base_ware_location table through connections from
 * SqlConnect.getConn(). A lookup by upper_code maps one row into a base_ware_location object. Four
 * update methods write different sets of columns for every row with a given upper_code, and each
 * also sets created_time to the current local time and created_user to a passed string. Every
 * method opens its own connection and closes it in finally, and all values are passed as SQL
 * parameters. Failures are written to the console and rethrown, so callers still see the
 * exception.
 */
using Socket测试工具.Model;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace Socket测试工具
{
    public class LoctionService
    {
        /// <summary>
        /// 查询并返回线路数据对象
        /// </summary>
        public static base_ware_location locationFind(string uper)
        {
            System.Data.SqlClient.SqlDataReader sqlDataReader = null;
            System.Data.SqlClient.SqlConnection conn = SqlConnect.getConn();
            // Returned unchanged when no row matches, so callers get an empty object rather than
            // null.
            base_ware_location location = new base_ware_location();
            try
            {
                string sql_where = $"select * from base_ware_location where upper_code=@upper_code";
                System.Data.SqlClient.SqlCommand sql_command = conn.CreateCommand();
                //要执行的SQL语句
                sql_command.CommandText = sql_where;
                // A null code becomes an empty string so that the parameter always has a value;
                // AddWithValue with null would leave it unsupplied and the command would fail.
                sql_command.Parameters.AddWithValue("@upper_code", uper ?? string.Empty);
                conn.Open();
                sqlDataReader = sql_command.ExecuteReader();
                // Each row replaces location, so when several rows share an upper_code, the last
                // one read is returned.
                while (sqlDataReader.Read())
                {
                    // Fields are read by position from select *, starting at ordinal 1 and
                    // skipping column 0, so this mapping depends on the table's column order. A
                    // NULL in any of these columns, or a column whose type does not match its
                    // getter (for example a non-int at ordinal 7), throws.
                    location = new base_ware_location()
                    {
                        upper_code = sqlDataReader.GetString(1),
                        down_code = sqlDataReader.GetString(2),
                        area = sqlDataReader.GetString(3),
                        equipment_type = sqlDataReader.GetString(4),
                        name = sqlDataReader.GetString(5),
                        logic_layer = sqlDataReader.GetString(6),
                        logic_col = sqlDataReader.GetInt32(7),
                        logic_row = sqlDataReader.GetString(8),
                        location_state = sqlDataReader.GetString(9),
                        status = sqlDataReader.GetInt32(10),
                        created_user = sqlDataReader.GetString(11),
                        created_time = sqlDataReader.GetDateTime(12),
                        gd1 = sqlDataReader.GetInt32(13),
                        gd2 = sqlDataReader.GetInt32(14),
                        gd3 = sqlDataReader.GetInt32(15),
                        gd4 = sqlDataReader.GetInt32(16),
                        update_time = sqlDataReader.GetDateTime(17),
                        order_num = sqlDataReader.GetInt32(18),
                        light_color = sqlDataReader.GetString(19),
                        task = sqlDataReader.GetInt32(20),
                        tpgd = sqlDataReader.GetInt32(21),
                    };

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine("查询线路信息失败");
                throw;
            }
            finally
            {
                // The reader is still null when the failure came before ExecuteReader, which is
                // why it is checked for null; the connection is closed whatever happened.
                sqlDataReader?.Close();//提高sql性能
                conn.Close(); //释放连接，空间
            }
            return location;
        }


        /// <summary>
        /// 重置数据库料位状态
        /// </summary>
        public static void locationUpdate(string upper_code, int tpgd, string loctionState, StationInfo stationInfo, string user)
        {
             
            System.Data.SqlClient.SqlConnection conn = SqlConnect.getConn();
            try
            {
                DateTime time = DateTime.Now;
                // Updates every row with this upper_code. The affected-row count from
                // ExecuteNonQuery is ignored, so an unknown code changes nothing and raises no
                // error.
                string sql = $"update base_ware_location set  location_state =@loctionState,tpgd=@tpgd,created_time=@time,created_user=@user where upper_code =@upper_code";
                System.Data.SqlClient.SqlCommand command = new SqlCommand(sql, conn);
                command.Parameters.AddWithValue("@tpgd", tpgd);
                // Unlike in locationFind, null strings are passed as they are; a null
                // loctionState, upper_code or user leaves its parameter without a value, and
                // ExecuteNonQuery throws.
                command.Parameters.AddWithValue("@loctionState", loctionState);
                command.Parameters.AddWithValue("@time", time);
                command.Parameters.AddWithValue("@upper_code", upper_code);
                command.Parameters.AddWithValue("@user", user);
                conn.Open();
                command.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine("修改距离失败");
                throw;
            }
            finally
            {
                conn.Close();
            }
        }
        /// <summary>
        /// Stamps only created_time and writes Stutas into created_user for the rows with
        /// upper_code, leaving the state and gd columns untouched.
        /// </summary>
        public static void locationUpdate_Lock(string upper_code, string Stutas)
        {
            System.Data.SqlClient.SqlConnection conn = SqlConnect.getConn();
            try
            {

                // DateTime.Now is local time, so the stored stamp follows the clock and time zone
                // of the machine running this code.
                DateTime time = DateTime.Now;
                string sql = $"update base_ware_location set created_time=@time,created_user=@stutas where upper_code =@upper_code";
                System.Data.SqlClient.SqlCommand command = new SqlCommand(sql, conn);
                command.Parameters.AddWithValue("@time", time);
                command.Parameters.AddWithValue("@stutas", Stutas);
                command.Parameters.AddWithValue("@upper_code", upper_code);
                conn.Open();
                command.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine("修改距离失败");
                throw;
            }
            finally
            {
                conn.Close();
            }
        }
        /// <summary>
        /// Applies the same stamp as locationUpdate_Lock and also overwrites the four gd columns
        /// with the given values.
        /// </summary>
        public static void locationUpdate_Lock_GF(string upper_code, string Stutas, int gd1, int gd2, int gd3, int gd4)
        {
            System.Data.SqlClient.SqlConnection conn = SqlConnect.getConn();
            try
            {

                DateTime time = DateTime.Now;
                string sql = $"update base_ware_location set gd1=@gd1,gd2=@gd2,gd3=@gd3,gd4=@gd4,created_time=@time,created_user=@stutas where upper_code =@upper_code";
                System.Data.SqlClient.SqlCommand command = new SqlCommand(sql, conn);
                command.Parameters.AddWithValue("@gd1", gd1);
                command.Parameters.AddWithValue("@gd2", gd2);
                command.Parameters.AddWithValue("@gd3", gd3);
                command.Parameters.AddWithValue("@gd4", gd4);
                command.Parameters.AddWithValue("@time", time);
                command.Parameters.AddWithValue("@stutas", Stutas);
                command.Parameters.AddWithValue("@upper_code", upper_code);
                conn.Open();
                command.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine("修改距离失败");
                throw;
            }
            finally
            {
                conn.Close();
            }
        }
        /// <summary>
        /// Writes the widest set of columns in one statement: location_state, tpgd, gd1 to gd4 and
        /// the time/user stamp, so they all change together.
        /// </summary>
        public static void locationUpdateGD(string upper_code, string locationSatae, int tpgd, int gd1, int gd2, int gd3, int gd4, string Stutas)
        {
            System.Data.SqlClient.SqlConnection conn = SqlConnect.getConn();
            try
            {

                DateTime time = DateTime.Now;
                string sql = $"update base_ware_location set location_state =@loctionState,tpgd=@tpgd,gd1=@gd1,gd2=@gd2,gd3=@gd3,gd4=@gd4,created_time=@time,created_user=@stutas where upper_code =@upper_code";
                System.Data.SqlClient.SqlCommand command = new SqlCommand(sql, conn);
                command.Parameters.AddWithValue("@loctionState", locationSatae);
                command.Parameters.AddWithValue("@tpgd", tpgd);
                command.Parameters.AddWithValue("@gd1", gd1);
                command.Parameters.AddWithValue("@gd2", gd2);
                command.Parameters.AddWithValue("@gd3", gd3);
                command.Parameters.AddWithValue("@gd4", gd4);
                command.Parameters.AddWithValue("@time", time);
                command.Parameters.AddWithValue("@Stutas", Stutas);
                command.Parameters.AddWithValue("@upper_code", upper_code);
                conn.Open();
                command.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine("修改距离失败");
                throw;
            }
            finally
            {
                conn.Close();
            }
        }

    }
}
