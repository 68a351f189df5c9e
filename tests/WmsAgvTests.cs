using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Socket测试工具;
using Xunit;

namespace Tests
{
    [Collection("程序")]
    public class WmsAgvTests
    {
        public WmsAgvTests(ProgramFixture program) { }

        [Fact]
        public void 立库站点推送WMS()
        {
            // The module reports only its first input on, and the test waits until a pushed body
            // reports siteStatus 1.
            using (new Module("127.0.0.11", "100000"))
            using (var wms = new FakeHttp(8080, body => "{\"code\":\"1\"}"))
            {
                Util.WaitFor(() => { lock (wms.Bodies) return wms.Bodies.Any(b => b.Contains("\"siteStatus\":1")); });
                JToken site;
                // Bodies are read under the lock because the listener thread appends to them.
                lock (wms.Bodies) site = JArray.Parse(wms.Bodies.Last(b => b.Contains("Z01")))[0];
                Assert.Equal(("Z01", "ZJLK01托盘光电", 1, 1), ((string)site["wareHouseCode"], (string)site["locationCode"], (int)site["siteState"], (int)site["siteStatus"]));
                Util.WaitFor(() => { lock (wms.Bodies) return wms.Bodies.Contains("[]"); });//F01 无负极立库
            }
        }

        private static void AddStation(string group, string ip, string button)
        {
            // Each added station has a 托盘光电 detail on light 0 and a 按钮 detail on light 1, both
            // using the given address prefix.
            FormMain.stationInfos.Add(new StationInfo
            {
                group = group,
                ip = ip,
                isLight = true,
                stationDetials = new[] { new StationDetial { lightIndex = 0, stationIndex = 6, agvAddress = button + "托盘光电" },
                    new StationDetial { lightIndex = 1, stationIndex = 99, agvAddress = button + "按钮" } }.ToList()
            });
        }

        // 按钮按下：按 AGV 调度的应答开关 lightInfo[2]；切卷不按应答 2 关灯，按钮一直按着时请求后 13 秒内不再请求
        [Theory]
        [InlineData("127.0.0.11", "110000", "ZJLK01", true)]
        [InlineData("127.0.0.12", "100001", "ZJGF01", true)]
        [InlineData("127.0.0.14", "110000", "ZJQJ01", false)]
        [InlineData("127.0.0.15", "110000", "FJFT01", true)]
        public void 呼叫按钮请求AGV调度(string ip, string inputs, string address, bool offOnCancel)
        {
            AddStation("正极切卷缓存架", "127.0.0.14", "ZJQJ01上料");
            AddStation("负极分条缓存架", "127.0.0.15", "FJFT01");
            FormMain.appConfig.MonitorLight = false;
            int answer = 1;
            try
            {
                // The handler captures answer, so later assignments change the next reply. A value
                // of 0 gives status false, and any other value gives status true with that value
                // as data.
                using (var agv = new FakeHttp(8098, body => answer == 0 ? "{\"status\":false}" : "{\"status\":true,\"data\":" + answer + "}"))
                using (var m = new Module(ip, inputs))
                {
                    Func<int> calls = () => { lock (agv.Bodies) return agv.Bodies.Count; };
                    Util.WaitFor(() => m.Lights[2]);
                    lock (agv.Bodies) Assert.Equal("{\"data\":\"" + address + "\"}", agv.Bodies[0]);
                    // The inputs stay on for 2.5 seconds, and exactly one request must have been
                    // sent in that time.
                    Thread.Sleep(2500);
                    Assert.Equal(1, calls());

                    answer = 2;
                    // Resetting btnRequestTime lifts the wait between requests, so the held button
                    // triggers a new request at once.
                    Util.Station(ip).btnRequestTime = DateTime.MinValue;
                    int count = calls();
                    Util.WaitFor(() => calls() > count);
                    Thread.Sleep(300);
                    Assert.Equal(offOnCancel, !m.Lights[2]);

                    answer = 0;//调用失败：灯不变
                    Util.Station(ip).btnRequestTime = DateTime.MinValue;
                    count = calls();
                    Util.WaitFor(() => calls() > count);
                    Thread.Sleep(300);//等这次调用处理完
                    // Lights[2] is set on locally, so the check below shows whether a failed call
                    // turns it off, whatever the previous step did.
                    m.Lights[2] = true;
                    Util.Station(ip).btnRequestTime = DateTime.MinValue;
                    count = calls();
                    Util.WaitFor(() => calls() > count);
                    Thread.Sleep(300);
                    Assert.True(m.Lights[2]);
                }
            }
            finally
            {
                FormMain.appConfig.MonitorLight = true;
                FormMain.stationInfos.RemoveAll(t => t.ip == "127.0.0.14" || t.ip == "127.0.0.15");
            }
        }
    }
}
