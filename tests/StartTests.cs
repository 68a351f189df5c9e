/*
 * Checks that start-up loads the configured flags and stations and opens TCP port 8899 and the
 * HTTP interface. It also checks that btnStart toggles both off and back on.
 */
using System.Linq;
using System.Net.Sockets;
using Socket测试工具;
using Xunit;

namespace Tests
{
    [Collection("程序")]
    public class StartTests
    {
        private readonly ProgramFixture program;
        public StartTests(ProgramFixture program) { this.program = program; }

        [Fact]
        public void 启动载入配置并开关服务()
        {
            Assert.True(FormMain.appConfig.UpdateToDB && FormMain.appConfig.MonitorLight);
            var rack = Util.Station("127.0.0.12");
            Assert.Equal("正极辊分下料缓存架", rack.group);
            Assert.Equal(new[] { 6, 5, 4, 3, 2, 99 }, rack.stationDetials.Select(t => t.stationIndex));
            Assert.Equal(new[] { 0, 1, 2 }, rack.lightInfo);
            // This count holds only because tests that add stations remove them again.
            Assert.Equal(3, FormMain.stationInfos.Count);

            Assert.True((bool)Util.Json("/gh/getconnectinfos")["status"]);
            new TcpClient("127.0.0.1", 8899).Close();

            // The fixture's click already started the program, so this click stops it.
            program.Click("btnStart");//停止
            Assert.Null(FormMain.pelvoTo);
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 8899));
            Assert.ThrowsAny<System.Exception>(() => Util.Post("/gh/getconnectinfos"));

            program.Click("btnStart");//再启动
            Assert.True((bool)Util.Json("/gh/getconnectinfos")["status"]);
        }
    }
}
