/*
 * Checks that station inputs sent by a Module reach the SQL Server tables base_ware_location and
 * dt_stationinfo, that database columns decide which lights are written, and that the
 * LoctionService and TryTranExecute helpers behave as expected. Row runs raw SQL through
 * SqlConnect.getConn and is used both to read rows and to run updates, inserts and deletes. Most
 * tests open a Module for a station address with an input string and poll the database with
 * Util.WaitFor until the expected columns appear. Static program state such as stationInfos and
 * appConfig.MonitorLight is changed and put back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Socket测试工具;
using Xunit;

namespace Tests
{
    [Collection("程序")]
    public class DbTests
    {
        /// <summary>
        /// Station addresses; the tests expect rows ZJLK01 and ZJGF01 to follow the inputs sent
        /// from these two addresses.
        /// </summary>
        private const string LK = "127.0.0.11", GF = "127.0.0.12";

        public DbTests(ProgramFixture program) { }

        private static Dictionary<string, object> Row(string sql, params object[] args)
        {
            using (var conn = SqlConnect.getConn())
            {
                var cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
                conn.Open();
                using (var r = cmd.ExecuteReader())
                    return r.Read() ? Enumerable.Range(0, r.FieldCount).ToDictionary(r.GetName, r.GetValue) : null;
            }
        }

        /// <summary>
        /// Reads the base_ware_location row whose upper_code equals the code.
        /// </summary>
        private static Dictionary<string, object> Location(string code) => Row("select * from base_ware_location where upper_code=@p0", code);

        [Fact]
        public void 立库缓存架状态写库()
        {
            //没有托盘光电的缓存架排在前面，不挡其他站点写库
            FormMain.stationInfos.Insert(0, new StationInfo { group = "负极切卷缓存架", ip = "127.0.0.16", stationDetials = new[] { new StationDetial { lightIndex = 5, stationIndex = 99, agvAddress = "FJQJ01上料按钮" } }.ToList() });
            try
            {
                using (var m = new Module(LK, "100000"))
                {
                    // Input 0 lit ("100000") must give LocationState_Stored with tpgd 1, all off
                    // gives LocationState_Empty with tpgd 0, and wireless_time is checked to be
                    // within 5 seconds.
                    Util.WaitFor(() => (string)Location("ZJLK01")["location_state"] == "LocationState_Stored" && (int)Location("ZJLK01")["tpgd"] == 1);
                    m.SetInputs("000000");
                    Util.WaitFor(() => (string)Location("ZJLK01")["location_state"] == "LocationState_Empty" && (int)Location("ZJLK01")["tpgd"] == 0);
                    Assert.True((DateTime.Now - (DateTime)Location("ZJLK01")["wireless_time"]).TotalSeconds < 5);
                }
            }
            finally { FormMain.stationInfos.RemoveAll(t => t.ip == "127.0.0.16"); }
        }

        [Fact]
        public void 辊分下料缓存架状态与光电写库()
        {
            using (var m = new Module(GF, "110100"))
            {
                // tpgd, gd1, gd2, gd3 and gd4 are expected to equal inputs 0 to 4: input "110100"
                // gives "11010" with Stored, and "001010" gives "00101" with Empty, because input
                // 0 is off.
                Func<string, bool> state = s =>
                {
                    var row = Location("ZJGF01");
                    return (string)row["location_state"] == s && $"{row["tpgd"]}{row["gd1"]}{row["gd2"]}{row["gd3"]}{row["gd4"]}" == (s.EndsWith("Stored") ? "11010" : "00101");
                };
                Util.WaitFor(() => state("LocationState_Stored"));
                m.SetInputs("001010");
                Util.WaitFor(() => state("LocationState_Empty"));
            }
        }

        [Fact]
        public void 站点状态同步到AGV调度中心()
        {
            using (var m = new Module(GF, "100100"))
            {
                // With "100100", the entries for input 3 (光电3) and input 0 (托盘光电) get getStatus 1,
                // while 光电1 (input 1) stays 0.
                Util.WaitFor(() => (int)Row("select * from dt_stationinfo where stationCode=@p0", "ZJGF01光电3")["getStatus"] == 1);
                var pallet = Row("select * from dt_stationinfo where stationCode=@p0", "ZJGF01托盘光电");
                Assert.Equal(1, pallet["getStatus"]);
                Assert.True((DateTime.Now - (DateTime)pallet["getLastTime"]).TotalSeconds < 5);
                Assert.Equal(0, Row("select * from dt_stationinfo where stationCode=@p0", "ZJGF01光电1")["getStatus"]);
            }
        }

        // 灯期望：lightInfo 0、1、2 三路，'1' 亮 '0' 灭 '-' 不写
        [Theory]
        [InlineData("1", 1, 0, "-11")]
        [InlineData("1", 1, 1, "-01")]
        [InlineData("1", 0, 0, "-10")]
        [InlineData("1", 2, 0, "1--")]
        [InlineData("1", 3, 0, "010")]
        [InlineData("0", 1, 0, "-01")]
        [InlineData("0", 1, 1, "-11")]
        [InlineData("0", 0, 1, "-10")]
        [InlineData("0", 3, 0, "000")]
        public void 数据库逻辑列与任务决定料架灯(string cargo, int logicCol, int task, string lights)
        {
            // The columns are set before the module connects, so the program reads them on its
            // first pass.
            Row("update base_ware_location set logic_col=@p0, task=@p1 where upper_code='ZJLK01'", logicCol, task);
            using (var m = new Module(LK, cargo + "00000"))
            {
                // Each light that should be written starts at the opposite value, so the wait
                // passes only after the program has really written it; for "-11", lights 1 and 2
                // start off and must turn on.
                for (int i = 0; i < 3; i++) if (lights[i] != '-') m.Lights[i] = lights[i] == '0';
                Util.WaitFor(() => Enumerable.Range(0, 3).All(i => lights[i] == '-' || m.Lights[i] == (lights[i] == '1')));
            }
        }

        [Fact]
        public void 关闭MonitorLight后不按数据库写灯()
        {
            // appConfig is shared static state, so the flag is set back to true in finally even
            // when the asserts fail.
            FormMain.appConfig.MonitorLight = false;
            try
            {
                using (var m = new Module(LK, "100000"))
                {
                    Util.WaitFor(() => Util.Station(LK).stationDetials[0].status == 1);
                    // After detail 0 reports, 1.5 seconds pass with no write at all reaching the
                    // module.
                    System.Threading.Thread.Sleep(1500);
                    Assert.Empty(m.Writes);
                }
            }
            finally { FormMain.appConfig.MonitorLight = true; }
        }

        [Fact]
        public void 料位表查询与更新()
        {
            // Deleting first lets the test run again without a duplicate TEST01 row; the insert
            // copies ZJLK01 under a fixed id and code TEST01.
            Row("delete from base_ware_location where upper_code='TEST01'");
            Row("insert into base_ware_location select '0A000000-0000-0000-0000-00000000000A','TEST01',down_code,area,equipment_type,name,logic_layer,logic_col,logic_row,location_state,status,created_user,created_time,gd1,gd2,gd3,gd4,update_time,order_num,light_color,task,tpgd,wireless_time from base_ware_location where upper_code='ZJLK01'");
            Assert.Equal("TEST01", LoctionService.locationFind("TEST01").upper_code);
            // An unknown code gives an object whose upper_code is null, not a null result.
            Assert.Null(LoctionService.locationFind("无").upper_code);

            // The update is expected to store the state, tpgd 1 and the user name in created_user,
            // and to set created_time to about now.
            LoctionService.locationUpdate("TEST01", 1, "LocationState_Stored", null, "张三");
            var found = LoctionService.locationFind("TEST01");
            Assert.Equal(("LocationState_Stored", 1, "张三"), (found.location_state, found.tpgd, found.created_user));
            Assert.True((DateTime.Now - found.created_time).TotalSeconds < 5);

            LoctionService.locationUpdate_Lock("TEST01", "锁定");
            Assert.Equal("锁定", LoctionService.locationFind("TEST01").created_user);

            // The GF lock variant also writes gd1 to gd4, here 1, 0, 1, 0.
            LoctionService.locationUpdate_Lock_GF("TEST01", "挂放", 1, 0, 1, 0);
            found = LoctionService.locationFind("TEST01");
            Assert.Equal(("挂放", 1, 0, 1, 0), (found.created_user, found.gd1, found.gd2, found.gd3, found.gd4));

            LoctionService.locationUpdateGD("TEST01", "LocationState_Empty", 0, 0, 1, 0, 1, "光电");
            found = LoctionService.locationFind("TEST01");
            Assert.Equal(("LocationState_Empty", 0, 0, 1, 0, 1, "光电"), (found.location_state, found.tpgd, found.gd1, found.gd2, found.gd3, found.gd4, found.created_user));

            //读取失败要让调用方知道，不当作空料位
            Row("update base_ware_location set task=NULL where upper_code='TEST01'");
            Assert.ThrowsAny<Exception>(() => LoctionService.locationFind("TEST01"));
        }

        [Fact]
        public void 事务锁标志挡住重入()
        {
            int loc = 0, runs = 0;
            // The inner call uses the same ref flag while the outer one runs, so only the outer
            // body runs (runs 1). The outer call returns an empty message and leaves the flag at 0
            // afterwards.
            string msg = WCSService.TryCachHelper.TryTranExecute(db =>
            {
                runs++;
                WCSService.TryCachHelper.TryTranExecute(d => runs++, ref loc);
            }, ref loc);
            Assert.Equal(("", 1, 0), (msg, runs, loc));
        }
    }
}
