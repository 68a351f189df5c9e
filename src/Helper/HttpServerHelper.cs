/*
 * Runs a small HTTP API on a TouchSocket HttpService. The HttpServerHelper constructor configures
 * the listener on the given port, starts it and attaches MyHttpPlug. MyHttpPlug answers every GET
 * with a fixed text. It sends a POST to a GetDataController method chosen by the lowercased path
 * and returns that method's string with CORS headers. Other request methods get an empty reply
 * carrying the same CORS headers, and PUT is only passed to the base class. Close disposes the
 * service.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using TouchSocket.Core;
using TouchSocket.Http;
using TouchSocket.Sockets;
using System.Data.SqlClient;
using System.Reflection.Emit;
using System.Windows.Forms;
using Socket测试工具.Model;
using TouchSocket.Http.WebSockets;
using Socket测试工具.Http;

namespace Socket测试工具
{
    public class HttpServerHelper
    {
        private HttpService service;
        public HttpServerHelper(int port)
        {
            service = new HttpService();
            // UsePlugin enables the plugin pipeline that MyHttpPlug joins after Start.
            service.Setup(new TouchSocketConfig()//加载配置
             .UsePlugin()
             .SetListenIPHosts(new IPHost(port)))
            .Start();//启动服务
                     //添加Http请求处理插件
            service.AddPlugin<MyHttpPlug>();
        }
        /// <summary>
        /// 关闭Http服务
        /// </summary>
        internal void Close()
        {
            service?.Dispose();
        }
    }
    class MyHttpPlug : HttpPluginBase
    {
        /// <summary>
        /// A single controller instance serves every request handled by this plugin.
        /// </summary>
        private GetDataController getData = new GetDataController();
        /// <summary>
        /// Whatever the path or query, the caller always gets the same text reply.
        /// </summary>
        protected override void OnGet(ITcpClientBase client, HttpContextEventArgs e)
        {
            //请求路径
            string path = e.Context.Request.RelativeURL;
            //请求方式
            string method = e.Context.Request.Method;
            //获取请求参数,如？a=1&b=2 pairs集合内容为a=1,b=2
            NameValueCollection pairs = e.Context.Request.Query;

            // 返回响应信息,不同的响应，直接new对应的响应类进行赋值返回即可.
            e.Context.Response.FromText("成功收到请求").Answer();
            base.OnGet(client, e);
        }
        protected override void OnPost(ITcpClientBase client, HttpContextEventArgs e)
        {
            string body = e.Context.Request.GetBody();
            string path = e.Context.Request.RelativeURL;
            NameValueCollection query = e.Context.Request.Query;
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Only the first value of a repeated key is kept, so ?group=A&group=B gives
            // dict["group"] = "A".
            foreach (string key in query.AllKeys)
            {
                dict.Add(key, query.GetValues(key)[0]);
            }
            // Stays as the reply body when no route matches, together with the 404 status set in
            // the default branch.
            string result = "请求地址不存在！";
            // Lowercasing makes route matching case-insensitive, so /GH/Reset reaches Reset.
            switch (path.ToLower())
            {
                case "/gh/getshowgroupinfo":
                    result = getData.getShowGroupInfo(dict);
                    break;
                case "/gh/getconnectinfos":
                    result = getData.GetConnectInfos();
                    break;
                case "/gh/reset":
                    result = getData.Reset();
                    break;
                // Unlike the other routes, this one receives the raw request body instead of the
                // query dictionary.
                case "/gh/doorsignal":
                    result = getData.doorsignal(body);
                    break;
                case "/gh/setlight":
                    result = getData.SetLight(dict);
                    break;
                case "/gh/getgrouplist":
                    result = getData.GetGroupList();
                    break;
                case "/gh/setalllight":
                    result = getData.SetAllLight(dict);
                    break;
                case "/gh/setdoor":
                    result = getData.SetDoor(dict);
                    break;
                default:
                    e.Context.Response.StatusCode = "404";
                    break;

            }
            // Headers are added on every POST, including the 404 case, so browsers from any origin
            // can read the reply.
            e.Context.Response.ContentType = "application/json";
            e.Context.Response.Headers.Add("Access-Control-Allow-Origin", "*");
            e.Context.Response.Headers.Add("Access-Control-Allow-Methods", "*");
            e.Context.Response.Headers.Add("Access-Control-Allow-Headers", "*");
            e.Context.Response.FromText(result).Answer();
            base.OnPost(client, e);
        }

        protected override void OnPut(ITcpClientBase client, HttpContextEventArgs e)
        {
            base.OnPut(client, e);
        }

        /// <summary>
        /// Catches methods without their own handler, such as a browser's OPTIONS preflight, and
        /// answers them with only the CORS headers.
        /// </summary>
        protected override void OnReceivedOtherHttpRequest(ITcpClientBase client, HttpContextEventArgs e)
        {
            string method = e.Context.Request.Method;
            e.Context.Response.Headers.Add("Access-Control-Allow-Origin", "*");
            e.Context.Response.Headers.Add("Access-Control-Allow-Methods", "*");
            e.Context.Response.Headers.Add("Access-Control-Allow-Headers", "*");
            e.Context.Response.Answer();
            base.OnReceivedOtherHttpRequest(client, e);
        }
    }
}
