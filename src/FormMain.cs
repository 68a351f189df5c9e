/*
 * Main window that reads AppConfig.json and StationInfo.json at load, starts or stops a PelvoTo
 * socket service and an HttpServerHelper API server on the ports typed into two boxes, and sends
 * light commands to the client IPs selected in a list. The static fields hold the config,
 * stations, running PelvoTo and start time without needing a form instance. A non-null pelvoTo
 * marks the service as running. A timer mirrors PelvoTo.IPs into the list box.
 */
using Newtonsoft.Json;
using Socket测试工具.Model;
using Socket测试工具.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Socket测试工具
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// 站点信息
        /// </summary>
        public static List<StationInfo> stationInfos = new List<StationInfo>();
        /// <summary>
        /// wifi模块服务
        /// </summary>
        public static PelvoTo pelvoTo;
        /// <summary>
        /// 配置
        /// </summary>
        public static AppConfig appConfig = new AppConfig();
        /// <summary>
        /// 服务启动时间
        /// </summary>
        public static DateTime startServerTime;

        private HttpServerHelper httpServer;

        public FormMain()
        {
            InitializeComponent();
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // If AppConfig.json loads but StationInfo.json fails, appConfig is already replaced
            // while stationInfos keeps its previous value, empty on first load.
            try
            {
                appConfig = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText("./AppConfig.json"));
                //同组同ip的行为一个站点
                List<TempModel> rows = JsonConvert.DeserializeObject<List<TempModel>>(File.ReadAllText("./StationInfo.json"));
                // Rows with the same group and ip merge into one StationInfo, and isLight and
                // lightInfo come only from the first such row. lightInfo must be comma-separated
                // integers, so "1,2,3" gives {1,2,3}; an empty or non-numeric part makes int.Parse
                // throw and aborts the whole load.
                stationInfos = rows.GroupBy(t => new { t.group, t.ip }).Select(g => new StationInfo
                {
                    group = g.Key.group,
                    ip = g.Key.ip,
                    isLight = g.First().isLight,
                    lightInfo = g.First().lightInfo.Split(',').Select(int.Parse).ToArray(),
                    stationDetials = g.Select(t => new StationDetial
                    {
                        lightIndex = t.lightIndex,
                        stationIndex = t.stationIndex,
                        agvAddress = t.agvAddress
                    }).ToList()
                }).ToList();
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.Message, "加载配置失败Log");
                MessageBox.Show("加载配置失败：" + ex.Message, "提示");
            }
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            // The button toggles, so a second click stops the running service.
            if (pelvoTo != null)
            {
                StopServer();
                return;
            }
            try
            {
                // If the API port is invalid or HttpServerHelper fails, the catch's StopServer
                // closes the PelvoTo just created and nulls it, so the next click starts afresh.
                pelvoTo = new PelvoTo(int.Parse(txtPort.Text));
                httpServer = new HttpServerHelper(int.Parse(txtApiPort.Text));
                startServerTime = DateTime.Now;
                btnStart.Text = "停止";
                txtPort.Enabled = txtApiPort.Enabled = false;
            }
            catch (Exception ex)
            {
                StopServer();
                MessageBox.Show("启动失败：" + ex.Message, "提示");
            }
        }

        private void StopServer()
        {
            pelvoTo?.Close();
            pelvoTo = null;
            httpServer?.Close();
            httpServer = null;
            btnStart.Text = "启动";
            txtPort.Enabled = txtApiPort.Enabled = true;
        }

        private void timerRefresh_Tick(object sender, EventArgs e)
        {
            // When stopped, the list is compared with an empty array and is cleared once. It is
            // rebuilt only when the IP sequence or its order changes, and still-present selections
            // are restored: selected {A,B} with new IPs {B,C} leaves B selected.
            string[] ips = pelvoTo?.IPs ?? new string[0];
            if (!ips.SequenceEqual(lstIPs.Items.Cast<string>()))
            {
                List<string> selected = lstIPs.SelectedItems.Cast<string>().ToList();
                lstIPs.Items.Clear();
                lstIPs.Items.AddRange(ips);
                foreach (string ip in selected.Where(ips.Contains))
                {
                    lstIPs.SelectedItems.Add(ip);
                }
            }
        }

        private void SetLights(int type)
        {
            if (pelvoTo == null)
            {
                MessageBox.Show("服务未启动！", "提示");
                return;
            }
            // With nothing selected, an empty list is passed.
            pelvoTo.SetMuchLight(lstIPs.SelectedItems.Cast<string>().ToList(), type);
        }

        private void btnCloseAll_Click(object sender, EventArgs e)
        {
            SetLights(1);
        }

        private void btnOpenAll_Click(object sender, EventArgs e)
        {
            SetLights(2);
        }

        private void btnOpenDoor_Click(object sender, EventArgs e)
        {
            SetLights(3);
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            StopServer();
        }
    }
}
