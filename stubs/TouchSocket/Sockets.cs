// TouchSocket 替身：按本程序调用方（PelvoTo）写出的最小 TCP 服务端，非原库。
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TouchSocket.Core;

namespace TouchSocket.Sockets;

public class IPHost { public IPHost(int port) { Port = port; } public int Port { get; } }
public enum ServerState { None, Running, Disposed }
public enum AdapterFilter { AllAdapter }
public interface ITcpClientBase { string IP { get; } int Port { get; } }
public interface IWaitingClient<TClient> { byte[] SendThenReturn(byte[] data, int timeout); } // 发送后等该客户端下一包数据
/// <summary>
/// TouchSocket's connecting arguments also let a handler refuse the connection; here they carry
/// only the ID, so a handler can rename a client but not reject it.
/// </summary>
public class ConnectingEventArgs : EventArgs { public string ID { get; set; } }

public class WaitingOptions
{
    public AdapterFilter AdapterFilter { get; set; }
    public bool BreakTrigger { get; set; }        // 断开时中断等待
    public bool ThrowBreakException { get; set; } // 中断时抛异常
}

public class TcpService : IDisposable
{
    private readonly ConcurrentDictionary<string, SocketClient> clients = new();
    private readonly List<TcpListener> listeners = new();
    private TouchSocketConfig config = new();
    private int idSeed;

    public ServerState ServerState { get; private set; }
    public event Action<SocketClient, ConnectingEventArgs> Connecting;
    public event Action<SocketClient, ByteBlock, IRequestInfo> Received;

    public TcpService Setup(TouchSocketConfig config) { this.config = config; return this; }

    public TcpService Start()
    {
        if (ServerState == ServerState.Disposed) throw new ObjectDisposedException(nameof(TcpService));
        if (ServerState == ServerState.Running) return this;
        try
        {
            foreach (var h in config.Hosts)
            {
                var l = new TcpListener(IPAddress.Any, h.Port);
                l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true); // 释放后立即可重新监听
                listeners.Add(l);
                l.Start();
            }
        }
        catch { listeners.ForEach(l => l.Stop()); listeners.Clear(); throw; }
        ServerState = ServerState.Running;
        foreach (var l in listeners) new Thread(() => AcceptLoop(l)) { IsBackground = true }.Start();
        Log("开始监听端口 " + string.Join(",", config.Hosts.Select(h => h.Port)));
        return this;
    }

    private void AcceptLoop(TcpListener l)
    {
        while (ServerState == ServerState.Running)
        {
            Socket s;
            try { s = l.AcceptSocket(); }
            catch (Exception ex) { if (ServerState != ServerState.Running) break; Log("接受连接异常：" + ex.Message); Thread.Sleep(100); continue; }
            try
            {
                var ep = (IPEndPoint)s.RemoteEndPoint;
                var c = new SocketClient(this, s, ep.Address.ToString(), ep.Port);
                var e = new ConnectingEventArgs { ID = Interlocked.Increment(ref idSeed).ToString() };
                Connecting?.Invoke(c, e);
                c.ID = e.ID;
                if (!clients.TryAdd(c.ID, c)) throw new Exception("ID 重复：" + c.ID);
                Log($"客户端 {c.ID} 已连接");
                if (ServerState != ServerState.Running) c.Close("服务释放");
                new Thread(c.ReadLoop) { IsBackground = true }.Start();
            }
            catch (Exception ex) { Log("接入失败：" + ex.Message); s.Close(); }
        }
    }

    internal void OnReceived(SocketClient c, byte[] data)
    {
        try { Received?.Invoke(c, new ByteBlock(data), null); }
        catch (Exception ex) { Log($"客户端 {c.ID} 处理数据异常：" + ex.Message); }
    }

    internal void OnClosed(SocketClient c) // 只移除自己（同 ID 可能已是新连接）
    {
        if (((ICollection<KeyValuePair<string, SocketClient>>)clients).Remove(new KeyValuePair<string, SocketClient>(c.ID, c)))
            Log($"客户端 {c.ID} 已断开：{c.CloseReason}");
    }

    private void Log(string message) => config.Log("[TcpService] " + message);

    public string[] GetIDs() => clients.Keys.ToArray();

    public bool TryGetSocketClient(string id, out SocketClient client) { client = null; return id != null && clients.TryGetValue(id, out client); }

    public void Send(string id, byte[] data)
    {
        // For an unknown ID TouchSocket throws its own ClientNotFindException; this stub throws a
        // plain Exception.
        if (!TryGetSocketClient(id, out var c)) throw new Exception($"客户端 {id} 不存在");
        c.Send(data);
    }

    public void Dispose()
    {
        if (ServerState == ServerState.Disposed) return;
        ServerState = ServerState.Disposed;
        listeners.ForEach(l => l.Stop());
        listeners.Clear();
        foreach (var c in clients.Values) { c.Close("服务释放"); OnClosed(c); }
        Log("服务已释放");
    }
}

public class SocketClient : ITcpClientBase
{
    private readonly TcpService service;
    private readonly Socket socket;
    private readonly object sendGate = new(), waitGate = new(), waitOne = new();
    private WaitingClient waiter; // 正在等待返回的一方
    internal string ID, CloseReason;

    internal SocketClient(TcpService service, Socket socket, string ip, int port) { this.service = service; this.socket = socket; IP = ip; Port = port; }

    public string IP { get; }
    public int Port { get; }

    public void Send(byte[] data)
    {
        lock (sendGate)
            for (int off = 0; off < data.Length;) off += socket.Send(data, off, data.Length - off, SocketFlags.None);
    }

    public IWaitingClient<SocketClient> GetWaitingClient(WaitingOptions options) => new WaitingClient { C = this, O = options };

    internal void ReadLoop()
    {
        var buf = new byte[65536];
        string reason = "对方关闭";
        try
        {
            for (int n; (n = socket.Receive(buf)) > 0;)
            {
                var data = new byte[n];
                Buffer.BlockCopy(buf, 0, data, 0, n);
                lock (waitGate) // 交给等待方的数据不再触发 Received
                    if (waiter != null && waiter.Data == null) { waiter.Data = data; waiter.Done.Set(); continue; }
                service.OnReceived(this, data);
            }
        }
        catch (Exception ex) { reason = ex.Message; }
        Close(reason);
        service.OnClosed(this);
    }

    internal void Close(string reason)
    {
        lock (waitGate)
        {
            if (CloseReason != null) return;
            CloseReason = reason;
            if (waiter?.O?.BreakTrigger == true) waiter.Done.Set();
        }
        try { socket.Shutdown(SocketShutdown.Both); } catch { }
        socket.Close();
    }

    private sealed class WaitingClient : IWaitingClient<SocketClient>
    {
        public SocketClient C;
        public WaitingOptions O;
        public byte[] Data;
        public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

        public byte[] SendThenReturn(byte[] data, int timeout)
        {
            lock (C.waitOne) // 同一客户端的等待依次进行
            {
                lock (C.waitGate)
                {
                    if (C.CloseReason != null) throw new Exception("连接已断开");
                    Data = null; Done.Reset(); C.waiter = this;
                }
                try
                {
                    C.Send(data);
                    if (!Done.Wait(timeout)) throw new TimeoutException("等待返回超时");
                    if (Data != null) return Data;
                    if (O.ThrowBreakException) throw new Exception("等待时连接已断开");
                    return new byte[0];
                }
                finally { lock (C.waitGate) C.waiter = null; }
            }
        }
    }
}
