/*
 * Drives the program's /gh/ HTTP endpoints while a Module connects from a station address,
 * checking JSON answers or raw bodies. Each test opens a Module, waits with Util.WaitFor until the
 * program's station entry for that address reflects it, then calls an endpoint and checks the
 * effect on the module's lights and writes. After the using block closes the module, the same
 * endpoints are called again to check their error answers. Tests change shared static state on
 * FormMain (stationInfos, station fields), and the one that adds a station removes it again in a
 * finally block.
 */
using System;
using System.Linq;
using System.Net;
using Socket测试工具;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Sharing the "程序" collection with DbTests keeps xUnit from running these classes in parallel,
    /// so they never touch the shared program state at the same time.
    /// </summary>
    [Collection("程序")]
    public class ApiTests
    {
        /// <summary>
        /// Address the Module connects from; Util.Station(Door) gives the program's entry for it,
        /// and the door group below is the one configured there.
        /// </summary>
        private const string Door = "127.0.0.13";
        /// <summary>
        /// Group names are Chinese, so they are escaped before going into query strings.
        /// </summary>
        private static readonly string DoorGroup = Uri.EscapeDataString("组装风铃门前门");

        public ApiTests(ProgramFixture program) { }

        [Fact]
        public void 查询组与组列表()
        {
            using (new Module(Door, "100000"))
            {
                // Input string "100000" sets input 0, so the wait is for detail 0 to report status
                // 1 before the group is queried.
                Util.WaitFor(() => Util.Station(Door).stationDetials[0].status == 1);
                var res = Util.Json("/gh/getshowgroupinfo?group=" + DoorGroup);
                Assert.True((bool)res["status"]);
                Assert.Equal(Door, (string)res["data"][0]["ip"]);
                Assert.Equal(1, (int)res["data"][0]["stationDetials"][0]["status"]);
            }
            // A group that is not configured gives status false and a message that names the
            // group.
            var none = Util.Json("/gh/getshowgroupinfo?group=" + Uri.EscapeDataString("无此组"));
            Assert.False((bool)none["status"]);
            Assert.Equal("未配置组:无此组!", (string)none["message"]);

            var groups = Util.Json("/gh/getgrouplist")["data"].Select(t => (string)t);
            // Assert.Equal on sequences checks order and count, so the endpoint must list every
            // configured group in stationInfos order, repeats included.
            Assert.Equal(FormMain.stationInfos.Select(t => t.group), groups);
        }

        [Fact]
        public void 设置灯与批量设置灯()
        {
            using (var m = new Module(Door))
            {
                // The light commands are sent only after the station reports eqStatus, so they are
                // not issued before the program sees the module.
                Util.WaitFor(() => Util.Station(Door).eqStatus);
                Assert.True((bool)Util.Json($"/gh/setlight?group={DoorGroup}&flag=1&index=4")["status"]);
                Util.WaitFor(() => m.Lights[4]);

                // The key 风铃门 occurs in the door group's name; with lights=05 the module is
                // expected to end with lights 0 and 5 on.
                Assert.True((bool)Util.Json("/gh/setalllight?flag=1&key=" + Uri.EscapeDataString("风铃门") + "&lights=05")["status"]);
                Util.WaitFor(() => m.Lights[0] && m.Lights[5]);
            }
            // Once the module is closed, an unknown group gets the fixed message, while the real
            // group fails with a message containing 未链接.
            var missing = Util.Json("/gh/setlight?group=x&flag=1&index=4");
            Assert.Equal("组不存在，或未配置信号灯ip！", (string)missing["message"]);
            var offline = Util.Json($"/gh/setlight?group={DoorGroup}&flag=1&index=4");
            Assert.False((bool)offline["status"]);
            Assert.Contains("未链接", (string)offline["message"]);
        }

        [Fact]
        public void 设置门()
        {
            using (var m = new Module(Door, "010000"))
            {
                // "010000" sets input 1, which is what the status=1 request below is checked
                // against.
                Util.WaitFor(() => Util.Station(Door).Input[1]);
                // The answer is the raw body "1", and the module must then show light 0 on and
                // have received the frame built by WriteData(false, 1).
                Assert.Equal("1", Util.Post($"/gh/setdoor?code={DoorGroup}&status=1").body);
                Util.WaitFor(() => m.Lights[0] && m.Wrote(PelvoToHandle.WriteData(false, 1)));

                // Moving the input to position 0 makes the status=0 request answer "2" and swap
                // light 0 off for light 1 on.
                m.SetInputs("100000");
                Util.WaitFor(() => Util.Station(Door).Input[0]);
                Assert.Equal("2", Util.Post($"/gh/setdoor?code={DoorGroup}&status=0").body);
                Util.WaitFor(() => !m.Lights[0] && m.Lights[1]);
            }
            // Unknown code answers "notexist" and a missing status answers "error".
            Assert.Equal("notexist", Util.Post("/gh/setdoor?code=x&status=1").body);
            Assert.Equal("error", Util.Post($"/gh/setdoor?code={DoorGroup}").body);
            // Ageing the last refresh by 7 seconds makes setdoor answer "timeout"; this runs after
            // the module is closed, so no new data resets the time.
            Util.Station(Door).lastRefreshTime = DateTime.Now.AddSeconds(-7);
            Assert.Equal("timeout", Util.Post($"/gh/setdoor?code={DoorGroup}&status=1").body);
        }

        [Fact]
        public void 门信号开门关门()
        {
            // R_comErr "true" asks for an open; the close request below is the same body with true
            // replaced by false.
            string open = "{\"R_comErr\":\"true\",\"DoorName\":\"组装风铃门前门\"}";
            using (var m = new Module(Door, "001000"))//传感器灭，开门到位
            {
                Util.WaitFor(() => Util.Station(Door).stationDetials[2].status == 1);
                m.AnswerRead = false;//开门要等回显，停答读帧免得读帧应答被当作回显
                System.Threading.Thread.Sleep(300);
                var res = Util.Json("/gh/doorsignal", open);
                Assert.Equal("开门到位", (string)res["message"]);
                // Input 2 lit gives message 开门到位 with data 2, and the module must have been sent
                // WriteData(true, 0).
                Assert.Equal(2, (int)res["data"]);
                Assert.True(m.Wrote(PelvoToHandle.WriteData(true, 0)));

                m.AnswerRead = true;
                // With input 0 lit instead, detail 0 reports status 1 and the same open request
                // returns data 3.
                m.SetInputs("100000");//传感器亮，门未到位
                Util.WaitFor(() => Util.Station(Door).stationDetials[0].status == 1);
                Assert.Equal(3, (int)Util.Json("/gh/doorsignal", open)["data"]);

                var close = Util.Json("/gh/doorsignal", open.Replace("true", "false"));
                Assert.Equal("关门未到位", (string)close["message"]);
                Util.WaitFor(() => m.Wrote(PelvoToHandle.WriteData(false, 0)));
            }
            var none = Util.Json("/gh/doorsignal", "{\"R_comErr\":\"true\",\"DoorName\":\"无此门\"}");
            Assert.Equal("未找到门的地址", (string)none["message"]);
            // With status forced to 0, the open request fails with a message containing 写入掉线.
            Util.Station(Door).stationDetials[0].status = 0;//模块已断开
            var offline = Util.Json("/gh/doorsignal", open);
            Assert.False((bool)offline["status"]);
            Assert.Contains("写入掉线", (string)offline["message"]);
            //其他门：关着时开门，写入后到位
            FormMain.stationInfos.Add(new StationInfo { group = "组装风铃门后门", ip = "127.0.0.16", isLight = true, stationDetials = new[] { new StationDetial { lightIndex = 2, stationIndex = 6, agvAddress = "ZZFLM02开门到位" } }.ToList() });
            try
            {
                using (var m = new Module("127.0.0.16") { AnswerRead = false })
                {
                    var doorInfo = Util.Station("127.0.0.16").stationDetials[0];
                    // Reply marks the detail as reached when it runs and answers with the same
                    // frame, so the door counts as open only after the program has written to the
                    // module.
                    m.Reply = f => { doorInfo.status = 1; return f; };
                    var res = Util.Json("/gh/doorsignal", open.Replace("前门", "后门"));
                    Assert.Equal(("开门到位", 2), ((string)res["message"], (int)res["data"]));
                }
            }
            finally { FormMain.stationInfos.RemoveAll(t => t.ip == "127.0.0.16"); }
        }

        [Fact]
        public void 连接信息与复位_其他请求()
        {
            using (new Module(Door))
            {
                Util.WaitFor(() => Util.Station(Door).eqStatus);
                // disconnectCount is set by hand so getconnectinfos can be checked for 5, and
                // reset must bring it back to 0.
                Util.Station(Door).disconnectCount = 5;
                var info = Util.Json("/gh/getconnectinfos")["data"]["info"].First(t => (string)t["ip"] == Door);
                Assert.True((bool)info["online"]);
                Assert.Equal(5, (int)info["disconnectCount"]);

                Assert.True((bool)Util.Json("/gh/reset")["status"]);
                Assert.Equal(0, Util.Station(Door).disconnectCount);
                // reset also sets FormMain.startServerTime to about now, within 2 seconds.
                Assert.True((DateTime.Now - FormMain.startServerTime).TotalSeconds < 2);
            }
            // An unknown path answers 404 with a fixed text, GET on a known path answers 成功收到请求
            // instead of the data, and OPTIONS answers 200.
            var notFound = Util.Post("/gh/nothing");
            Assert.Equal(404, notFound.code);
            Assert.Equal("请求地址不存在！", notFound.body);
            Assert.Equal("成功收到请求", Util.Post("/gh/getconnectinfos", method: "GET").body);
            Assert.Equal(200, Util.Post("/gh/getconnectinfos", method: "OPTIONS").code);
        }
    }
}
