// TouchSocket 替身：按本程序调用方（HttpServerHelper）写出的最小 HTTP 服务，基于 HttpListener，非原库。
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using TouchSocket.Core;
using TouchSocket.Sockets;

namespace TouchSocket.Http;

public class HttpService : IDisposable
{
    private readonly object gate = new();
    private HttpPluginBase[] plugins = new HttpPluginBase[0];
    private TouchSocketConfig config = new();
    private HttpListener listener;

    public HttpService Setup(TouchSocketConfig config) { this.config = config; return this; }

    public HttpService Start()
    {
        var l = new HttpListener();
        // A * prefix makes HttpListener on Windows need a URL reservation or elevated rights,
        // while TouchSocket's own HttpService listens on a plain TCP socket.
        foreach (var h in config.Hosts) l.Prefixes.Add($"http://*:{h.Port}/");
        l.Start();
        listener = l;
        new Thread(() =>
        {
            while (l.IsListening)
            {
                HttpListenerContext c;
                try { c = l.GetContext(); } catch { break; } // 已停止
                ThreadPool.QueueUserWorkItem(_ => Handle(c));
            }
        }) { IsBackground = true }.Start();
        return this;
    }

    // 启动后也可添加
    public T AddPlugin<T>() where T : HttpPluginBase, new()
    {
        var p = new T();
        lock (gate) plugins = plugins.Concat(new[] { p }).ToArray();
        return p;
    }

    private void Handle(HttpListenerContext c)
    {
        var e = new HttpContextEventArgs { Context = new HttpContext(c) };
        var res = e.Context.Response;
        try
        {
            var client = new RemoteClient { IP = c.Request.RemoteEndPoint?.Address.ToString(), Port = c.Request.RemoteEndPoint?.Port ?? 0 };
            foreach (var p in plugins) if (!res.Responsed) p.Handle(client, e);
            // A request that no plugin answers gets an empty 404 here, and a thrown handler gets a
            // 500 carrying the exception message.
            if (!res.Responsed) { res.StatusCode = "404"; res.Answer(); } // 没有插件响应
        }
        catch (Exception ex)
        {
            config.Log("[HttpService] 处理请求异常：" + ex.Message);
            try { if (res.Responsed) c.Response.Abort(); else { res.StatusCode = "500"; res.FromText(ex.Message).Answer(); } } catch { }
        }
    }

    public void Dispose() { try { listener?.Close(); } catch { } listener = null; }

    private sealed class RemoteClient : ITcpClientBase { public string IP { get; set; } public int Port { get; set; } }
}

// 按请求方式分发，默认什么也不做
public abstract class HttpPluginBase
{
    protected virtual void OnGet(ITcpClientBase client, HttpContextEventArgs e) { }
    protected virtual void OnPost(ITcpClientBase client, HttpContextEventArgs e) { }
    protected virtual void OnPut(ITcpClientBase client, HttpContextEventArgs e) { }
    protected virtual void OnReceivedOtherHttpRequest(ITcpClientBase client, HttpContextEventArgs e) { }

    internal void Handle(ITcpClientBase client, HttpContextEventArgs e)
    {
        switch (e.Context.Request.Method.ToUpperInvariant())
        {
            case "GET": OnGet(client, e); break;
            case "POST": OnPost(client, e); break;
            case "PUT": OnPut(client, e); break;
            default: OnReceivedOtherHttpRequest(client, e); break;
        }
    }
}

public class HttpContextEventArgs : EventArgs { public HttpContext Context { get; internal set; } }

public class HttpContext
{
    internal HttpContext(HttpListenerContext c) { Request = new HttpRequest(c.Request); Response = new HttpResponse(c.Response); }
    public HttpRequest Request { get; }
    public HttpResponse Response { get; }
}

public class HttpRequest
{
    private readonly HttpListenerRequest r;
    private string body;

    internal HttpRequest(HttpListenerRequest r)
    {
        this.r = r;
        var raw = r.RawUrl ?? "";
        int q = raw.IndexOf('?');
        foreach (var kv in (q < 0 ? "" : raw.Substring(q + 1)).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int i = kv.IndexOf('='); // 自行按 UTF-8 解码查询串
            Query.Add(Decode(i < 0 ? kv : kv.Substring(0, i)), i < 0 ? "" : Decode(kv.Substring(i + 1)));
        }
    }

    private static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

    public string RelativeURL => r.Url.AbsolutePath;
    public string Method => r.HttpMethod;
    public NameValueCollection Query { get; } = new NameValueCollection();

    public string GetBody() => body ??= new StreamReader(r.InputStream, Encoding.UTF8).ReadToEnd();
}

public class HttpResponse
{
    private readonly HttpListenerResponse r;
    private byte[] content = new byte[0];
    internal bool Responsed;

    internal HttpResponse(HttpListenerResponse r) { this.r = r; }

    public string StatusCode { get; set; } = "200";
    public string ContentType { get; set; }
    public NameValueCollection Headers { get; } = new NameValueCollection();

    public HttpResponse FromText(string text) { content = Encoding.UTF8.GetBytes(text ?? ""); ContentType ??= "text/plain; charset=utf-8"; return this; }

    // 发送响应，只能一次
    public void Answer()
    {
        if (Responsed) throw new InvalidOperationException("该请求已响应");
        Responsed = true;
        r.StatusCode = int.Parse(StatusCode);
        if (ContentType != null) r.ContentType = ContentType;
        foreach (string k in Headers) foreach (var v in Headers.GetValues(k)) r.AppendHeader(k, v);
        r.ContentLength64 = content.Length;
        r.OutputStream.Write(content, 0, content.Length);
        r.Close();
    }
}
