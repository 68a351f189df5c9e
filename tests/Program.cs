/*
 * Provides the shared harness. It contains one FormMain started as the program starts it and
 * shared by every test in the 程序 collection. A Module plays an IO module over TCP, and a FakeHttp
 * plays an outside HTTP service. Util helpers poll conditions, call the program's HTTP interface
 * on port 8090 and look up stations. Parallel runs are off because all tests share the form,
 * static program state and fixed ports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Socket测试工具;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    [CollectionDefinition("程序")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }

    /// <summary>
    /// 像 Program 一样打开 FormMain，并点“启动”
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public FormMain Form;

        public ProgramFixture()
        {
            // Relative paths the program opens then resolve against the test output folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Form = new FormMain();
            Form.Show();
            Click("btnStart");
        }

        /// <summary>
        /// Searches nested controls and takes the first match. An unknown name throws instead of
        /// returning null.
        /// </summary>
        public T Find<T>(string name) where T : Control => (T)Form.Controls.Find(name, true)[0];

        public void Click(string name) => Find<Button>(name).PerformClick();

        public void Dispose() => Form.Close();
    }

    /// <summary>
    /// 测试里扮演 WiFi IO 模块：从自己的回环地址连到模块端口，按输入回读帧，回显写帧
    /// </summary>
    public class Module : IDisposable
    {
        private readonly TcpClient tcp;
        private readonly string ip;
        public bool[] Inputs = new bool[6];
        public bool[] Lights = new bool[6];
        public List<byte[]> Writes = new List<byte[]>();
        public Func<byte[], byte[]> Reply = frame => frame;
        public bool AnswerRead = true;
        private bool polled;

        public Module(string ip, string inputs = "000000")
        {
            SetInputs(inputs);
            this.ip = ip;
            // The local end is bound to the given loopback address with port 0, so the program
            // sees the connection coming from that address. That is how it is matched to a
            // station.
            tcp = new TcpClient(new IPEndPoint(IPAddress.Parse(ip), 0));
            tcp.Connect("127.0.0.1", 8899);
            new Thread(Loop) { IsBackground = true }.Start();
            // The constructor returns only after the first read poll has been answered.
            Util.WaitFor(() => polled);//已应答读帧即已接入
            Thread.Sleep(200);
        }

        public void SetInputs(string inputs) => Inputs = inputs.Select(c => c == '1').ToArray();

        private void Loop()
        {
            var s = tcp.GetStream();
            var frame = new byte[8];
            try
            {
                while (true)
                {
                    // Reads exactly eight bytes per frame. A zero-byte read means the peer closed,
                    // and it ends the loop through the catch below.
                    for (int n = 0; n < 8;) n += s.Read(frame, n, 8 - n) is int r && r > 0 ? r : throw new IOException();
                    if (frame[1] == 0x01)
                    {
                        if (!AnswerRead) continue;
                        byte xx = 0;
                        for (int j = 0; j < 6; j++) if (!Inputs[j]) xx |= (byte)(1 << j);
                        s.Write(new byte[] { 1, 1, 1, xx, 0x3D, 0xC9 }, 0, 6);
                        polled = true;
                        continue;
                    }
                    // Any frame that is not a read is treated as a light write: byte 3 picks the
                    // light, and 0xFF in byte 4 turns it on. Reply echoes the frame by default,
                    // and a null result sends nothing.
                    lock (Writes) Writes.Add((byte[])frame.Clone());
                    Lights[frame[3]] = frame[4] == 0xFF;
                    var answer = Reply(frame);
                    if (answer != null) s.Write(answer, 0, answer.Length);
                }
            }
            catch { }
        }

        public void Send(byte[] data) => tcp.GetStream().Write(data, 0, data.Length);

        public bool Wrote(byte[] frame) { lock (Writes) return Writes.Any(w => w.SequenceEqual(frame)); }

        public void Dispose()
        {
            tcp.Close();
            // Waiting until the program drops the address lets the next test open a module on the
            // same address.
            Util.WaitFor(() => !FormMain.pelvoTo.IPs.Contains(ip));//程序已断开该模块
        }
    }

    /// <summary>
    /// 测试里扮演 WMS、AGV 调度等 HTTP 服务
    /// </summary>
    public class FakeHttp : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public List<string> Bodies = new List<string>();

        public FakeHttp(int port, Func<string, string> answer)
        {
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Requests are served one at a time on a background thread. Each body is recorded
            // under a lock, and answer maps it to the response text. Closing the listener makes
            // GetContext throw, and the loop ends once IsListening is false.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var c = listener.GetContext();
                        string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                        lock (Bodies) Bodies.Add(body);
                        byte[] data = Encoding.UTF8.GetBytes(answer(body));
                        c.Response.OutputStream.Write(data, 0, data.Length);
                        c.Response.Close();
                    }
                    catch { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Close();
    }

    public static class Util
    {
        /// <summary>
        /// Polls every 100 ms and fails with 等待超时 once the limit (5 seconds by default) passes
        /// without the condition holding.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int ms = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "等待超时");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// POST 到程序的接口，返回状态码与内容
        /// </summary>
        public static (int code, string body) Post(string path, string body = "", string method = "POST")
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:8090" + path);
            request.Method = method;
            if (method != "GET")
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                request.ContentLength = data.Length;
                using (var s = request.GetRequestStream()) s.Write(data, 0, data.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { response = (HttpWebResponse)ex.Response; }
            using (response)
                return ((int)response.StatusCode, new StreamReader(response.GetResponseStream(), Encoding.UTF8).ReadToEnd());
        }

        public static JObject Json(string path, string body = "") => JObject.Parse(Post(path, body).body);

        public static StationInfo Station(string ip) => FormMain.stationInfos.First(t => t.ip == ip);
    }
}
