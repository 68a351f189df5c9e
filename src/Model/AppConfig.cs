/*
 * Plain settings holder: a database connection string and four boolean switches, with no logic.
 */
namespace Socket测试工具.Model
{
    public class AppConfig
    {
        public string DbConnectionString { get; set; }
        public bool UpdateToDB { get; set; }
        public bool UpdateToWMS { get; set; }
        public bool UpdateToAGVCenter { get; set; }
        public bool MonitorLight { get; set; }
    }
}
