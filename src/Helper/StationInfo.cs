/*
 * Holds in-memory state for one station group: its IP, connection and light flags, counters,
 * timestamps, light values, six input flags, and a list of details that link a light index to a
 * station index and address.
 */
using System;
using System.Collections.Generic;

namespace Socket测试工具
{
    public class StationInfo
    {
        public string group { get; set; }
        public string ip { get; set; } = string.Empty;
        public bool eqStatus { get; set; } = false;
        public bool isLight { get; set; }
        public int writeLightCount { get; set; } = 0;
        public DateTime lastRefreshTime { get; set; }
        public DateTime btnRequestTime { get; set; }
        /// <summary>
        /// Starts as three values: 0, 1 and 2.
        /// </summary>
        public int[] lightInfo { get; set; } = { 0, 1, 2 };
        public bool[] Input { get; set; } = new bool[6];
        public List<StationDetial> stationDetials { get; set; }

        public int disconnectCount { get; set; }
    }
    public class StationDetial
    {
        public int lightIndex { get; set; }
        public int stationIndex { get; set; }
        public string agvAddress { get; set; }
        /// <summary>
        /// A detail starts at -1 until a status is assigned.
        /// </summary>
        public int status { get; set; } = -1;

    }
}
