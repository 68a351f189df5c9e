/*
 * Lazily creates one shared FreeSql instance for SQL Server and offers thin insert, delete, select
 * and update wrappers over it. The first read of DB builds the instance from AppConfig.json, and
 * every later call in the process reuses it. Creating any FreeDB object reads DB right away
 * through the DataBase field initializer. Dispose releases the instance but leaves fsql set.
 */
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using Socket测试工具.Model;
using FreeSql;

namespace Socket测试工具.Tools
{
    public class FreeDB
    {
        private static IFreeSql fsql;
        public IFreeSql DataBase = DB;
        public static IFreeSql DB
        {
            get
            {
                if (fsql == null)
                {
                    string DbConnectionString = string.Empty;
                    string JsonContent = File.ReadAllText(Directory.GetCurrentDirectory() + "/AppConfig.json");
                    // The lazy .*? takes the first quoted text after the key, so
                    // "DbConnectionString": "abc" gives abc. If nothing matches, the builder still
                    // gets an empty string.
                    Match result = Regex.Match(JsonContent, "\"DbConnectionString\".*?:.*?\"(.*?)\"");
                    if (result.Success)
                    {
                        DbConnectionString = result.Groups[1].Value;
                    }
                    fsql = new FreeSqlBuilder().UseConnectionString(DataType.SqlServer, DbConnectionString).Build();
         
                }

                return fsql;
            }
            // Assignments are ignored, so the instance can only come from the config file.
            set { }
        }

        public int Remove<Entity>(Entity entity) where Entity : class
        {
            return DB.Delete<Entity>().Where(entity).ExecuteAffrows();
        }

        public int Add<Entity>(Entity entity) where Entity : class
        {
            return DB.Insert<Entity>(entity).ExecuteAffrows();
        }

        public int Add<Entity>(System.Collections.Generic.List<Entity> list) where Entity : class
        {
            return DB.Insert<Entity>(list).ExecuteAffrows();
        }

        public FreeSql.ISelect<Entity> Select<Entity>() where Entity : class
        {
            return DB.Select<Entity>();
        }

        public FreeSql.IUpdate<Entity> Update<Entity>(Entity entity) where Entity : class
        {
            // Only prepares the update; the caller must run ExecuteAffrows on the result.
            return DB.Update<Entity>().SetSource(entity);
        }

        public static void Dispose()
        {
            // fsql is not set back to null, so DB keeps returning this disposed instance.
            fsql?.Dispose();
        }

    }
}
