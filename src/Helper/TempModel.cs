/*
 * A flat row that joins one group's fields with a single detail's indices and address, storing
 * lightInfo as a string.
 */
namespace Socket测试工具
{
    public class TempModel
    {
        public string group { get; set; }
        public string ip { get; set; }
        public bool isLight { get; set; }
        public int lightIndex { get; set; }
        public int stationIndex { get; set; }
        public string agvAddress { get; set; }
        public string lightInfo { get; set; }
    }
}
