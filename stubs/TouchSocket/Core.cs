// TouchSocket 替身：按本程序调用方（PelvoTo、HttpServerHelper）写出的最小实现，非原库。
using System;
using System.IO;
using System.Text;
using TouchSocket.Sockets;

namespace TouchSocket.Core;

/// <summary>
/// Only a plain message is logged here; TouchSocket's ILog also takes a log level, a source object
/// and an exception.
/// </summary>
public interface ILog { void Log(string message); }

// 日志组：一条日志写给组内每个日志器
public class LoggerGroup : ILog
{
    private readonly ILog[] loggers;
    public LoggerGroup(params ILog[] loggers) { this.loggers = loggers ?? new ILog[0]; }
    public void Log(string message) { foreach (var l in loggers) l.Log(message); }
}

// 文件日志：追加到 目录/yyyy-MM-dd.log（相对当前目录）
public class FileLogger : ILog
{
    private static readonly object gate = new();
    private readonly string folder;
    public FileLogger(string folder) { this.folder = folder; }
    public void Log(string message)
    {
        lock (gate)
            try
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                    DateTime.Now.ToString("HH:mm:ss.fff ") + message + Environment.NewLine, Encoding.UTF8);
            }
            catch { } // 写日志失败不影响通讯
    }
}

// 容器：这里只存日志器
public class Container
{
    internal ILog Logger;
    public void SetSingletonLogger<TLogger>(TLogger logger) where TLogger : class, ILog => Logger = logger;
}

public class TouchSocketConfig
{
    internal IPHost[] Hosts = new IPHost[0];
    internal readonly Container Container = new();
    public TouchSocketConfig SetListenIPHosts(params IPHost[] hosts) { Hosts = hosts ?? new IPHost[0]; return this; }
    public TouchSocketConfig ConfigureContainer(Action<Container> action) { action?.Invoke(Container); return this; }
    public TouchSocketConfig UsePlugin() => this; // 插件总是可用
    internal void Log(string message) => Container.Logger?.Log(message);
}

// 一次读到的数据
public class ByteBlock
{
    private readonly byte[] data;
    internal ByteBlock(byte[] data) { this.data = data; }
    public byte[] ToArray() => (byte[])data.Clone();
}

public interface IRequestInfo { } // 无适配器，Received 时为 null
