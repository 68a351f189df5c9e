/*
 * Runs the started program against a simulated IO module on 127.0.0.13. The tests check that
 * read-poll replies become station status and input flags and that malformed replies are dropped.
 * They also check that light writes reach the module and wait for its echo, that form buttons
 * switch lights, and that frame building, input parsing and DES round-trip. Each Module connects
 * before the test body runs and is disposed only after the program drops the address, so the same
 * address can be reused.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Socket测试工具;
using Socket测试工具.Tools;
using Xunit;

namespace Tests
{
    [Collection("程序")]
    public class ModuleTests
    {
        private const string Door = "127.0.0.13";
        private readonly ProgramFixture program;
        public ModuleTests(ProgramFixture program) { this.program = program; }

        [Fact]
        public void 轮询应答变为站点状态_错帧不收()
        {
            // Inputs 101000 make the module reply with 0b111010, because a bit is set for each
            // input that is off. Input must read back the original pattern.
            using (var m = new Module(Door, "101000"))
            {
                var door = Util.Station(Door);
                Util.WaitFor(() => door.eqStatus && door.stationDetials.Select(t => t.status).SequenceEqual(new[] { 1, 0, 1 }));
                Assert.Equal(new[] { true, false, true, false, false, false }, door.Input);

                m.SetInputs("010000");
                Util.WaitFor(() => door.stationDetials.Select(t => t.status).SequenceEqual(new[] { 0, 1, 0 }));

                // With poll replies stopped, the sleep lets pending polls go unanswered, so the
                // refresh time could only change if one of the two bad frames below were accepted.
                m.AnswerRead = false;
                Thread.Sleep(1200);
                DateTime last = door.lastRefreshTime;
                m.Send(new byte[] { 0x01, 0x01, 0x01, 0x00, 0x3D, 0xC8 });//校验不符
                m.Send(new byte[] { 0x01, 0x01, 0x01, 0x00, 0x3D });//长度不足
                Thread.Sleep(500);
                Assert.Equal(last, door.lastRefreshTime);
                Assert.Equal(new[] { 0, 1, 0 }, door.stationDetials.Select(t => t.status));
            }
        }

        [Fact]
        public void 写灯到达模块()
        {
            using (var m = new Module(Door))
            {
                Assert.True(FormMain.pelvoTo.Write(Door, true, 3).status);
                Util.WaitFor(() => m.Wrote(PelvoToHandle.WriteData(true, 3)));

                var res = FormMain.pelvoTo.Write("127.0.0.99", true, 3);
                Assert.False(res.status);
                Assert.Contains("未链接", res.message);
            }
        }

        [Fact]
        public void 写灯等待回显_不一致与超时()
        {
            // The initializer runs after the constructor, whose wait for a poll reply has already
            // succeeded. From then on only write echoes come back on the socket.
            using (var m = new Module(Door) { AnswerRead = false })
            {
                Assert.True(FormMain.pelvoTo.WriteForWait(Door, true, 2).status);

                // A reply that differs from the sent frame must raise the mismatch error, and a
                // missing reply must raise the timeout error.
                m.Reply = f => new byte[] { 1, 5, 0, 9, 0, 0 };
                Assert.Contains("发送与响应不一致", Assert.ThrowsAny<Exception>(() => FormMain.pelvoTo.WriteForWait(Door, true, 2)).Message);

                m.Reply = f => null;
                Assert.Contains("写入超时", Assert.ThrowsAny<Exception>(() => FormMain.pelvoTo.WriteForWait(Door, true, 2)).Message);
            }
            // Once the module is disposed the address is no longer connected, which gives the
            // offline error.
            Assert.Contains("写入掉线", Assert.ThrowsAny<Exception>(() => FormMain.pelvoTo.WriteForWait("127.0.0.99", true, 2)).Message);
        }

        [Fact]
        public void 窗体按钮批量开关灯()
        {
            using (var m = new Module(Door))
            {
                var list = program.Find<ListBox>("lstIPs");
                // DoEvents pumps the form's message loop so that the list box can show the new
                // connection while this thread polls.
                Util.WaitFor(() => { Application.DoEvents(); return list.Items.Contains(Door); });
                list.SelectedItems.Add(Door);

                program.Click("btnOpenAll");
                Util.WaitFor(() => m.Lights.All(t => t));
                program.Click("btnCloseAll");
                Util.WaitFor(() => !m.Lights.Any(t => t));
                program.Click("btnOpenDoor");
                Util.WaitFor(() => m.Lights.SequenceEqual(new[] { false, true, false, false, true, false }));
            }
        }

        [Fact]
        public void 报文_写帧校验与输入反相()
        {
            for (int i = 0; i < 6; i++)
            {
                foreach (bool flag in new[] { true, false })
                {
                    byte[] frame = PelvoToHandle.WriteData(flag, i);
                    // Each write frame is 1, 5, 0, the light index, then 0xFF or 0 and 0. These
                    // six bytes are followed by the two bytes that Crc computes over them.
                    Assert.Equal(new byte[] { 1, 5, 0, (byte)i, (byte)(flag ? 0xFF : 0), 0 }, frame.Take(6));
                    Assert.Equal(Crc(frame.Take(6).ToArray()), frame.Skip(6));
                }
            }
            // 0b111010 has bits 1, 3, 4 and 5 set. ReadData inverts the low six bits, so only bits
            // 0 and 2 read as true.
            Assert.Equal(new[] { true, false, true, false, false, false }, PelvoToHandle.ReadData(new byte[] { 1, 1, 1, 0b111010, 0x3D, 0xC9 }));
        }

        /// <summary>
        /// Computes the Modbus RTU CRC-16 (start 0xFFFF, reflected polynomial 0xA001) over the data
        /// and returns it low byte first.
        /// </summary>
        private static byte[] Crc(byte[] data)
        {
            int c = 0xFFFF;
            foreach (byte x in data)
            {
                c ^= x;
                for (int i = 0; i < 8; i++) c = (c & 1) != 0 ? (c >> 1) ^ 0xA001 : c >> 1;
            }
            return new[] { (byte)c, (byte)(c >> 8) };
        }

        [Fact]
        public void DES加解密()
        {
            string text = "冠鸿wifi 127.0.0.11";
            string secret = DesHelper.DESEncrypt(text);
            Assert.NotEqual(text, secret);
            Assert.Equal(text, DesHelper.DESDecrypt(secret));
        }
    }
}
