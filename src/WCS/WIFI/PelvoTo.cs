/*
 * Runs a TCP server that polls networked I/O modules about once a second, turns each reply into
 * on/off inputs per station, and drives request buttons and signal lights from those inputs. The
 * constructor starts the listener and the KeepRead loop, which sends a fixed poll frame to every
 * connected client. It then creates three more loops, UpdateToDB, UpdateToMWS and
 * UpdateToAGVCenter, and each one is started only when its config flag is set. Service_Received
 * writes the decoded inputs into the shared FormMain.stationInfos list that every loop reads, then
 * calls MonitorBtn and MonitorLight for each station on that ip. Connections are keyed "ip:port",
 * so Write, WriteForWait and SetMuchLight find a client by its ip prefix. The static isRunning
 * flag and m_service are shared by all instances, and Close ends every loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Socket测试工具.Http;
using Socket测试工具.Model;
using Socket测试工具.Tools;
using TouchSocket.Core;
using TouchSocket.Sockets;
using WCSService;

namespace Socket测试工具
{
    public class PelvoTo
    {
        /// <summary>
        /// Static, so one listener exists across instances; a new instance disposes the previous
        /// one if it is still running.
        /// </summary>
        private static TcpService m_service;

        /// <summary>
        /// 冠鸿wifi，数据上传mws
        /// </summary>
        private void UpdateToMWS()
        {
            // The loop thread is always created but is started only when UpdateToWMS is set in the
            // config (see the check below).
            Thread thread = new Thread(new ThreadStart(() =>
            {
                while (isRunning)
                {
                    try
                    {
                        //立库分 正负极，推送利库数据
                        List<StationInfo> classify = FormMain.stationInfos.Where(t => t.group.Contains("立库")).ToList();
                        // Stations are split by substring, so a group naming both polarities goes
                        // into both lists, and a 立库 group naming neither is never sent.
                        List<StationInfo> zjLibrarys = classify.Where(t => t.group.Contains("正极")).ToList();
                        List<StationInfo> fjLibrarys = classify.Where(t => t.group.Contains("负极")).ToList();
                        // Each polarity is posted on its own with its own warehouse code; Send
                        // catches and logs its own errors, so a failure here does not stop the
                        // loop.
                        Send(zjLibrarys, "Z01", "http://127.0.0.1:8080");
                        Send(fjLibrarys, "F01", "http://127.0.0.1:8080");
                        // The pause sits inside the try, so an exception before it skips the pause
                        // and the next pass starts at once.
                        Thread.Sleep(1000);
                    }
                    catch
                    {


                    }
                }
            }));
            // Background thread, so it does not keep the process alive at exit.
            thread.IsBackground = true;

            if (FormMain.appConfig.UpdateToWMS)
            {
                thread.Start();
            }

        }

        /// <summary>
        /// Builds one record per station that has a detail at stationIndex 6 and posts the whole
        /// list in one request. Stations without that detail are left out, and an empty list is
        /// still posted. Every exception, whether from the request or from the response check, is
        /// logged under the same log name and not rethrown.
        /// </summary>
        private void Send(List<StationInfo> source, string wareHouseCode, string apiAddress)
        {
            try
            {
                List<SitesSignalSync> uploadData = new List<SitesSignalSync>();
                foreach (StationInfo station in source)
                {
                    //找到地轨位置
                    StationDetial sdSite = station.stationDetials.FirstOrDefault(t => t.stationIndex == 6);
                    if (sdSite != null)
                    {
                        SitesSignalSync item = new SitesSignalSync();
                        item.wareHouseCode = wareHouseCode;
                        item.locationCode = sdSite.agvAddress;
                        // siteState is 0 only when the detail status is -1 and is 1 otherwise; for
                        // example, status 0 gives siteState 1 and siteStatus 0.
                        item.siteState = sdSite.status == -1 ? 0 : 1;
                        item.siteStatus = sdSite.status;
                        uploadData.Add(item);
                    }
                }

                Reposense response = HttpRequest.Post<Reposense>(apiAddress + "/sitesSignalSync", uploadData);
                // A response code of "0" is turned into an exception so that the catch below logs
                // it like a transport failure.
                if (response.code == "0") throw new Exception("同日返回错误:" + response);
            }
            catch (Exception ex)
            {
                Socket测试工具.Tools.Log.WriteLog(ex.Message, "同日接口记录");
            }
        }


        /// <summary>
        /// 监听灯
        /// </summary>
        private void MonitorLight(StationInfo station)
        {
            //非缓存站位且点位包含门
            if (!station.group.Contains("缓存架") && station.group.Contains("门"))
            {
                // Returns for groups that contain 门 but not 缓存架; a 缓存架 group goes on even if it
                // also contains 门.
                return;
            }

            //同时写相同ip的，解决人工切换后要关闭两侧信号灯
            List<StationInfo> sameIpStation = FormMain.stationInfos.Where(t => t.ip == station.ip).ToList();
            // Lights are set for every light-enabled station on the same ip, not just the station
            // that was read, so one module reading updates both sides.
            List<StationInfo> lightStation = sameIpStation.Where(t => t.isLight).ToList();
            if (lightStation.Count == 0)
            {
                return;
            }

            // The whole pass runs through TryCachHelper.TryExecute, which supplies the database
            // handle db used for the location lookups below.
            TryCachHelper.TryExecute(db =>
            {
                foreach (var item in lightStation)
                {
                    // switch (true) with when guards works like an if over group substrings; a
                    // group matching none of the listed names gets no light writes.
                    switch (true)
                    {
                        case true when item.group.Contains("1楼正极(立库缓存架)"):
                        case true when item.group.Contains("1楼负极(立库缓存架)"):
                        case true when item.group.Contains("负极铂材缓存架"):
                        case true when item.group.Contains("正极铂材缓存架"):
                        case true when item.group.Contains("正极涂布下料缓存架"):
                        case true when item.group.Contains("负极涂布下料缓存架"):
                        case true when item.group.Contains("正极辊分下料缓存架"):
                        case true when item.group.Contains("负极辊分下料缓存架"):
                        case true when item.group.Contains("正极切卷缓存架"):
                        case true when item.group.Contains("负极切卷缓存架"):
                            //地轨状态
                            var stationDetial = item.stationDetials.FirstOrDefault(t => t.stationIndex == 6);
                            // The light decision depends on the ground-rail detail at stationIndex
                            // 6; without it this station is skipped.
                            if (stationDetial != null)
                            {
                                //货物状态
                                int cargoStatus = stationDetial.status;


                                // The location key is the rail address with the "托盘光电" suffix
                                // removed, matched against upper_code; UpdateToDB derives the same
                                // key in the same way.
                                var address = stationDetial.agvAddress.Replace("托盘光电", "");
                                var wareLoacation = db.Queryable<base_ware_location>().First(v => v.upper_code == address);
                                //有货
                                if (cargoStatus == 1)
                                {
                                    // The null check covers a rail address with no matching
                                    // location row; then no lights are written for this station.
                                    if (wareLoacation != null)
                                    {
                                        // index records which column branch ran, so the task step
                                        // below knows whether light 1 was just turned on.
                                        int index = 0;
                                        // With cargo, logic_col picks which of lightInfo[0..2] are
                                        // lit: column 1 turns on lights 1 and 2, column 0 turns on
                                        // 1 and off 2, column 2 turns on 0, and any other value
                                        // leaves only light 1 on. lightInfo needs at least three
                                        // entries; a shorter one throws, and Service_Received logs
                                        // it.
                                        if (wareLoacation.logic_col == 1)
                                        {
                                            this.Write(item.ip, true, item.lightInfo[1]);
                                            this.Write(item.ip, true, item.lightInfo[2]);
                                            index = 1;
                                        }
                                        else if (wareLoacation.logic_col == 0)
                                        {
                                            this.Write(item.ip, true, item.lightInfo[1]);
                                            this.Write(item.ip, false, item.lightInfo[2]);
                                            index = 2;
                                        }
                                        else if (wareLoacation.logic_col == 2)
                                        {
                                            this.Write(item.ip, true, item.lightInfo[0]);
                                        }
                                        else
                                        {
                                            this.Write(item.ip, false, item.lightInfo[0]);
                                            this.Write(item.ip, true, item.lightInfo[1]);
                                            this.Write(item.ip, false, item.lightInfo[2]);
                                        }



                                        //缺红外取货后关灯
                                        if (wareLoacation.task == 1 && (index == 1 || index == 2))
                                        {
                                            // When the location has task 1 and the column branch
                                            // just lit light 1 (column 0 or 1), light 1 is written
                                            // off again, so it ends off.
                                            this.Write(item.ip, false, item.lightInfo[1]);
                                            index = 0;
                                        }
                                        else
                                        {
                                            // index is reset on every path; it is a local, so
                                            // nothing carries over to the next station.
                                            index = 0;
                                        }

                                    }
                                }
                                //没货
                                else if (cargoStatus == 0)
                                {
                                    if (wareLoacation != null)
                                    {
                                        // Without cargo the same column mapping applies but with
                                        // fewer lights: column 1 lights only 2, column 0 turns 1
                                        // and 2 off, column 2 still lights 0, and any other value
                                        // turns all three off.
                                        int index = 0;
                                        if (wareLoacation.logic_col == 1)
                                        {
                                            this.Write(item.ip, false, item.lightInfo[1]);
                                            this.Write(item.ip, true, item.lightInfo[2]);
                                            index = 1;
                                        }
                                        else if (wareLoacation.logic_col == 0)
                                        {
                                            this.Write(item.ip, false, item.lightInfo[1]);
                                            this.Write(item.ip, false, item.lightInfo[2]);
                                            index = 2;
                                        }
                                        else if (wareLoacation.logic_col == 2)
                                        {
                                            this.Write(item.ip, true, item.lightInfo[0]);
                                        }
                                        else
                                        {
                                            this.Write(item.ip, false, item.lightInfo[0]);
                                            this.Write(item.ip, false, item.lightInfo[1]);
                                            this.Write(item.ip, false, item.lightInfo[2]);
                                        }

                                        // For task 1 with column 0 or 1, an empty slot ends with
                                        // light 1 on.
                                        if (wareLoacation.task == 1 && index == 1)
                                        {
                                            this.Write(item.ip, false, item.lightInfo[1]);
                                            this.Write(item.ip, true, item.lightInfo[1]);
                                            index = 0;
                                        }
                                        else if (wareLoacation.task == 1 && index == 2)
                                        {
                                            this.Write(item.ip, true, item.lightInfo[1]);
                                            index = 0;
                                        }
                                        else
                                        {
                                            index = 0;
                                        }

                                    }
                                }
                            }


                            // Each Write sends on its own and logs its own failure, so one failed
                            // light does not stop the writes that follow.
                            break;
                    }
                }

            });



        }

        /// <summary>
        /// 监听按钮，目前存放wifi按钮  请求上下料
        /// </summary>
        /// <param name="station"></param>
        private void MonitorBtn(StationInfo station)
        {
            //非缓存站位
            if (!station.group.Contains("缓存架")) { return; }


            // The button is the detail at stationIndex 99, and its status must be 1 (pressed)
            // before any branch runs.
            StationDetial btnStationDetial = station.stationDetials.FirstOrDefault(t => t.stationIndex == 99);
            if (btnStationDetial != null)
            {
                //没有按钮
                if (btnStationDetial.status != 1)
                {
                    return;
                }

                // Branch order matters: 辊分下料缓存架 is tested first, then 立库缓存架, then 切卷缓存, and
                // anything else is treated as a plain button. A group matching several names takes
                // the first.
                if (station.group.Contains("辊分下料缓存架"))
                {
                    StationDetial btnStationDetial2 = station.stationDetials.FirstOrDefault(t => t.stationIndex == 99);

                    if (btnStationDetial2 == null || btnStationDetial2.status == -1)
                    {
                        return;
                    }

                    // This branch also needs the ground-rail detail at stationIndex 6 to exist and
                    // not read -1.
                    var stationDetial = station.stationDetials.FirstOrDefault(t => t.stationIndex == 6);
                    if (stationDetial == null || stationDetial.status == -1)
                    {
                        return;
                    }

                    //如果过了13秒


                    {

                        // A 13-second throttle per station kept in btnRequestTime: a request sent
                        // at 10:00:00 blocks further requests until after 10:00:13.
                        if ((DateTime.Now - station.btnRequestTime).TotalSeconds > 13)
                        {

                            //1上料请求,2下料请求
                            if (btnStationDetial2.status == 1 && stationDetial.status == 1)
                            {
                                // The address sent is the button address with the "上料按钮" suffix
                                // removed.
                                var address = btnStationDetial2.agvAddress.Replace("上料按钮", "");
                                WebResponse response = HttpRequest.Post("http://127.0.0.1:8098/api/WIFI/Rolloffcall", new AgvRequest<string>(address));
                                // The throttle time is set before the response is checked, so a
                                // failed call also waits the full 13 seconds.
                                station.btnRequestTime = DateTime.Now;
                                if (response.status)
                                {
                                    // Response data 1 lights lightInfo[2], 2 turns it off, and
                                    // other values leave it as it is. Data that Convert.ToInt32
                                    // cannot parse throws, and the caller logs it.
                                    if (Convert.ToInt32(response.data) == 1)
                                    {
                                        this.Write(station.ip, true, station.lightInfo[2]);
                                    }
                                    else if (Convert.ToInt32(response.data) == 2)
                                    {
                                        this.Write(station.ip, false, station.lightInfo[2]);
                                    }
                                }
                            }

                        }
                    }
                }
                else if (station.group.Contains("立库缓存架"))//立库默认亮按钮,按了触发
                {
                    // This branch does not reject a -1 status on the button or the rail; the
                    // status-1 test below is the only gate.
                    StationDetial btnStationDetial2 = station.stationDetials.FirstOrDefault(t => t.stationIndex == 99);
                    if (btnStationDetial2 == null)
                    {
                        return;
                    }

                    //地轨没信号
                    StationDetial stationDetial = station.stationDetials.FirstOrDefault(t => t.stationIndex == 6);
                    if (stationDetial == null)
                    {
                        return;
                    }

                    if ((DateTime.Now - station.btnRequestTime).TotalSeconds > 13)
                    {
                        //1上料请求,2下料请求
                        if (btnStationDetial2.status == 1 && stationDetial.status == 1)
                        {
                            // The suffix removed here is "按钮", unlike the "上料按钮" used in the 辊分
                            // and 切卷 branches.
                            var address = btnStationDetial2.agvAddress.Replace("按钮", "");
                            WebResponse response = HttpRequest.Post("http://127.0.0.1:8098/api/WIFI/Rolloffcall", new AgvRequest<string>(address));
                            // As in the 辊分 branch, the throttle time is set whether or not the
                            // call succeeds.
                            station.btnRequestTime = DateTime.Now;

                            // On success, every data value except 2 lights lightInfo[2]; only 2
                            // turns it off.
                            if (response.status)
                            {
                                if (Convert.ToInt32(response.data) == 1)
                                {
                                    this.Write(station.ip, true, station.lightInfo[2]);
                                }
                                else if (Convert.ToInt32(response.data) == 2)
                                {
                                    this.Write(station.ip, false, station.lightInfo[2]);
                                }
                                else
                                {
                                    this.Write(station.ip, true, station.lightInfo[2]);
                                }
                            }
                        }

                    }
                }
                else if (station.group.Contains("切卷缓存"))//按钮电平信号，没有心跳信号
                {
                    // Only the button status decides the request here; the rail detail must exist,
                    // but its status is not checked.
                    StationDetial btnStationDetial2 = station.stationDetials.FirstOrDefault(t => t.stationIndex == 99);

                    if (btnStationDetial2 == null || btnStationDetial2.status == -1)
                    {
                        return;
                    }

                    var stationDetial = station.stationDetials.FirstOrDefault(t => t.stationIndex == 6);
                    if (stationDetial == null)
                    {
                        return;
                    }

                    //如果过了13秒
                    {

                        if ((DateTime.Now - station.btnRequestTime).TotalSeconds > 13)
                        {
                            //1上料请求,2下料请求
                            if (btnStationDetial2.status == 1)
                            {
                                // The address is the button address without "上料按钮".
                                var address = btnStationDetial2.agvAddress.Replace("上料按钮", "");
                                WebResponse response = HttpRequest.Post("http://127.0.0.1:8098/api/WIFI/Rolloffcall", new AgvRequest<string>(address));
                                // The throttle time is set after the call on both the success and
                                // the failure path. Only data 1 changes a light, turning
                                // lightInfo[2] on.
                                if (response.status)
                                {
                                    if (Convert.ToInt32(response.data) == 1)
                                    {
                                        this.Write(station.ip, true, station.lightInfo[2]);

                                    }

                                    station.btnRequestTime = DateTime.Now;
                                }
                                else
                                {
                                    station.btnRequestTime = DateTime.Now;

                                }
                            }

                        }
                    }
                }
                else//普通wifi按钮
                {
                    // A plain button needs the button and the rail both present, not -1, and both
                    // reading 1.
                    StationDetial btnStationDetial2 = station.stationDetials.FirstOrDefault(t => t.stationIndex == 99);

                    if (btnStationDetial2 == null || btnStationDetial2.status == -1)
                    {
                        return;
                    }

                    var stationDetial = station.stationDetials.FirstOrDefault(t => t.stationIndex == 6);
                    if (stationDetial == null || stationDetial.status == -1)
                    {
                        return;
                    }

                    //如果过了13秒
                    if ((DateTime.Now - station.btnRequestTime).TotalSeconds > 13)
                    {

                        //1上料请求,2下料请求
                        if (btnStationDetial2.status == 1 && stationDetial.status == 1)
                        {
                            // The address is the button address with "按钮" removed.
                            var address = btnStationDetial2.agvAddress.Replace("按钮", "");
                            WebResponse response = HttpRequest.Post("http://127.0.0.1:8098/api/WIFI/Rolloffcall", new AgvRequest<string>(address));
                            if (response.status)
                            {
                                if (Convert.ToInt32(response.data) == 1)
                                {
                                    this.Write(station.ip, true, station.lightInfo[2]);
                                    // Only data 1 sets the throttle. Data 2 turns the light off
                                    // without it, so the next press is accepted at once, and other
                                    // values on success set nothing.
                                    station.btnRequestTime = DateTime.Now;
                                }
                                else if (Convert.ToInt32(response.data) == 2)
                                {
                                    this.Write(station.ip, false, station.lightInfo[2]);
                                }
                            }
                            else
                            {
                                // A failed call sets the throttle, so retries come at most every
                                // 13 seconds.
                                station.btnRequestTime = DateTime.Now;

                            }
                        }

                    }
                }
            }




        }


        /// <summary>
        /// 冠鸿wifi，数据更新到数据库
        /// </summary>
        private void UpdateToDB()
        {
            // Created always, started only when UpdateToDB is set in the config.
            Thread thread = new Thread(new ThreadStart(() =>
            {
                while (isRunning)
                {
                    try
                    {
                        TryCachHelper.TryExecute(db =>
                        {
                            var time = DateTime.Now;
                            // Only 缓存架 stations are written; each one's location row is found by
                            // the rail address, the same way as in MonitorLight.
                            foreach (StationInfo station in FormMain.stationInfos.Where(t => t.group.Contains("缓存架")))
                            {
                                var stationDetial = station.stationDetials.FirstOrDefault(t => t.stationIndex == 6);
                                if (stationDetial == null) { continue; }
                                var address = stationDetial.agvAddress.Replace("托盘光电", "");
                                var wareLoacation = db.Queryable<base_ware_location>().First(v => v.upper_code == address);
                                if (wareLoacation == null)
                                {
                                    continue;
                                }

                                // Details below index 20 exclude the button at 99 but include the
                                // rail at 6 and any photoelectric details.
                                List<StationDetial> stationDetials = station.stationDetials.Where(t => t.stationIndex < 20).ToList();

                                // For the first six groups, every detail below 20 writes the same
                                // location row in list order, so the last detail decides the final
                                // state. For example, details [index 2 = 1, index 6 = 0] leave the
                                // row Empty with tpgd 0.
                                switch (true)
                                {
                                    case true when station.group.Contains("1楼正极(立库缓存架)"):
                                    case true when station.group.Contains("1楼负极(立库缓存架)"):
                                    case true when station.group.Contains("负极铂材缓存架"):
                                    case true when station.group.Contains("正极铂材缓存架"):
                                    case true when station.group.Contains("正极涂布下料缓存架"):
                                    case true when station.group.Contains("负极涂布下料缓存架"):
                                        foreach (var item in stationDetials)
                                        {
                                            // Status -1 marks the location Closed and, unlike the
                                            // other branches, leaves wireless_time unchanged.
                                            if (item.status == -1)
                                            {
                                                wareLoacation.location_state = LoctionEnum.LoctionStateEnum.LocationState_Close.ToString();
                                                wareLoacation.tpgd = item.status;
                                                // WhereColumns(id) with UpdateColumns writes only
                                                // the listed columns of the row matched by id; the
                                                // other columns are not sent.
                                                db.Updateable(wareLoacation).WhereColumns(it => new {
                                                    id = it.id



                                                }).UpdateColumns(d => new
                                                {
                                                    location_state = d.location_state,
                                                    tpgd = d.tpgd,



                                                }).ExecuteCommand();

                                            }
                                            else if (item.status == 1)
                                            {
                                                wareLoacation.location_state = LoctionEnum.LoctionStateEnum.LocationState_Stored.ToString();
                                                wareLoacation.tpgd = item.status;
                                                wareLoacation.wireless_time = DateTime.Now;
                                                db.Updateable(wareLoacation).WhereColumns(it => new {
                                                    id = it.id



                                                }).UpdateColumns(d => new
                                                {
                                                    location_state = d.location_state,
                                                    tpgd = d.tpgd,
                                                    wireless_time = d.wireless_time,



                                                }).ExecuteCommand();
                                            }
                                            else if (item.status == 0)
                                            {
                                                wareLoacation.location_state = LoctionEnum.LoctionStateEnum.LocationState_Empty.ToString();
                                                wareLoacation.tpgd = item.status;
                                                wareLoacation.wireless_time = DateTime.Now;
                                                db.Updateable(wareLoacation).WhereColumns(it => new {
                                                    id = it.id



                                                }).UpdateColumns(d => new
                                                {
                                                    location_state = d.location_state,
                                                    tpgd = d.tpgd,
                                                    wireless_time = d.wireless_time,



                                                }).ExecuteCommand();
                                            }
                                            else
                                            {
                                                // Any status outside -1, 0 and 1 stores the literal
                                                // state "异常" and still refreshes wireless_time.
                                                wareLoacation.location_state = "异常";
                                                wareLoacation.tpgd = item.status;
                                                wareLoacation.wireless_time = DateTime.Now;
                                                db.Updateable(wareLoacation).WhereColumns(it => new {
                                                    id = it.id



                                                }).UpdateColumns(d => new
                                                {
                                                    location_state = d.location_state,
                                                    tpgd = d.tpgd,
                                                    wireless_time = d.wireless_time,



                                                }).ExecuteCommand();
                                            }
                                        }
                                        break;
                                    // For 辊分 and 切卷 groups the rail state decides the location
                                    // state, and the four photoelectric readings at indexes 5, 4,
                                    // 3 and 2 are stored as gd1 to gd4.
                                    case true when station.group.Contains("正极辊分下料缓存架"):
                                    case true when station.group.Contains("负极辊分下料缓存架"):
                                    case true when station.group.Contains("正极切卷缓存架"):
                                    case true when station.group.Contains("负极切卷缓存架"):
                                        //推地轨状态为主，光电为辅助。（在无法获取地轨时，才根据光电完成位置状态处理）
                                        //地轨
                                        StationDetial stationDetialTG = station.stationDetials.FirstOrDefault(t => t.stationIndex == 6);
                                        //光电1
                                        StationDetial GD1 = station.stationDetials.FirstOrDefault(t => t.stationIndex == 5);
                                        //光电2
                                        StationDetial GD2 = station.stationDetials.FirstOrDefault(t => t.stationIndex == 4);
                                        //光电3
                                        StationDetial GD3 = station.stationDetials.FirstOrDefault(t => t.stationIndex == 3);
                                        //光电4
                                        StationDetial GD4 = station.stationDetials.FirstOrDefault(t => t.stationIndex == 2);
                                        // The rail detail is the same one checked at the top of
                                        // the loop, so it is not null here. GD1 to GD4 are read
                                        // without a null check and must exist. A rail status
                                        // outside -1, 0 and 1 writes nothing for these groups.
                                        if (stationDetialTG.status == -1)
                                        {
                                            // Each branch also writes its state word to the
                                            // TEXTLog log on every pass.
                                            Socket测试工具.Tools.Log.WriteLog("未连接", "TEXTLog");
                                            wareLoacation.location_state = LoctionEnum.LoctionStateEnum.LocationState_Close.ToString();
                                            wareLoacation.tpgd = stationDetialTG.status;
                                            wareLoacation.gd1 = GD1.status;
                                            wareLoacation.gd2 = GD2.status;
                                            wareLoacation.gd3 = GD3.status;
                                            wareLoacation.gd4 = GD4.status;
                                            wareLoacation.wireless_time = DateTime.Now;

                                            db.Updateable(wareLoacation).WhereColumns(it => new {
                                                id = it.id
                                            }).UpdateColumns(d => new
                                            {
                                                location_state = d.location_state,
                                                tpgd = d.tpgd,
                                                gd1 = d.gd1,
                                                gd2 = d.gd2,
                                                gd3 = d.gd3,
                                                gd4 = d.gd4,
                                                wireless_time = d.wireless_time,
                                            }).ExecuteCommand();
                                        }
                                        else if (stationDetialTG.status == 1)
                                        {
                                            Socket测试工具.Tools.Log.WriteLog("有货", "TEXTLog");
                                            wareLoacation.location_state = LoctionEnum.LoctionStateEnum.LocationState_Stored.ToString();
                                            wareLoacation.tpgd = stationDetialTG.status;
                                            wareLoacation.gd1 = GD1.status;
                                            wareLoacation.gd2 = GD2.status;
                                            wareLoacation.gd3 = GD3.status;
                                            wareLoacation.gd4 = GD4.status;
                                            wareLoacation.wireless_time = DateTime.Now;


                                            db.Updateable(wareLoacation).WhereColumns(it => new {
                                                id = it.id
                                            }).UpdateColumns(d => new
                                            {
                                                location_state = d.location_state,
                                                tpgd = d.tpgd,
                                                gd1 = d.gd1,
                                                gd2 = d.gd2,
                                                gd3 = d.gd3,
                                                gd4 = d.gd4,
                                                wireless_time = d.wireless_time,
                                            }).ExecuteCommand();

                                        }
                                        else if (stationDetialTG.status == 0)
                                        {
                                            Socket测试工具.Tools.Log.WriteLog("无货", "TEXTLog");
                                            wareLoacation.location_state = LoctionEnum.LoctionStateEnum.LocationState_Empty.ToString();
                                            wareLoacation.tpgd = stationDetialTG.status;
                                            wareLoacation.gd1 = GD1.status;
                                            wareLoacation.gd2 = GD2.status;
                                            wareLoacation.gd3 = GD3.status;
                                            wareLoacation.gd4 = GD4.status;
                                            wareLoacation.wireless_time = DateTime.Now;

                                            db.Updateable(wareLoacation).WhereColumns(it => new {
                                                id = it.id



                                            }).UpdateColumns(d => new
                                            {
                                                location_state = d.location_state,
                                                tpgd = d.tpgd,
                                                gd1 = d.gd1,
                                                gd2 = d.gd2,
                                                gd3 = d.gd3,
                                                gd4 = d.gd4,
                                                wireless_time = d.wireless_time,



                                            }).ExecuteCommand();
                                        }
                                        break;
                                }
                            }
                        });


                        // The pause sits inside the try, so after a logged exception the next pass
                        // starts without waiting.
                        Thread.Sleep(1000);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(ex.Message, $"UpdateDB失败Log");

                    }
                }
            }));
            thread.IsBackground = true;

            // Controlled by UpdateToDB in the config.
            if (FormMain.appConfig.UpdateToDB)
            {
                thread.Start();
            }
        }

        /// <summary>
        /// 冠鸿wifi，数据上传AGV调度中心
        /// </summary>
        private void UpdateToAGVCenter()
        {
            // Created always, started only when UpdateToAGVCenter is set in the config.
            Thread thread = new Thread(new ThreadStart(() =>
            {
                while (isRunning)
                {
                    try
                    {
                        // One row per detail below index 20 across all stations, keyed by
                        // agvAddress; every row in a pass carries the same lastTime, taken before
                        // the loop.
                        List<dt_stationinfo> param = new List<dt_stationinfo>();
                        DateTime lastTime = DateTime.Now;
                        foreach (StationInfo station in FormMain.stationInfos)
                        {
                            List<StationDetial> stationDetials = station.stationDetials.Where(t => t.stationIndex < 20).ToList();
                            foreach (var item in stationDetials)
                            {
                                param.Add(new dt_stationinfo()
                                {
                                    getStatus = item.status,
                                    stationCode = item.agvAddress,
                                    getLastTime = lastTime
                                });
                            }
                        }
                        // The sleep comes before the writes, so the stored rows are about a second
                        // old when written.
                        Thread.Sleep(1000);
                        // Rows are updated one at a time; an exception stops the rest of the pass
                        // and is dropped without logging.
                        param.ForEach(t => freeDB.Update(t).ExecuteAffrows());
                    }
                    catch (Exception ex)
                    {


                    }
                }
            }));
            thread.IsBackground = true;

            if (FormMain.appConfig.UpdateToAGVCenter)
            {
                thread.Start();
            }
        }



        /// <summary>
        /// 缓存当前在线ip数组
        /// </summary>
        private string[] ids = null;
        /// <summary>
        /// Used only by the AGV-center loop.
        /// </summary>
        FreeDB freeDB = new FreeDB();
        /// <summary>
        /// Sets the shared run flag, replaces any running listener, starts listening on the given
        /// port, then starts the loops. Because isRunning and m_service are static, a new instance
        /// also affects loops started by an earlier one.
        /// </summary>
        public PelvoTo(int port)
        {
            isRunning = true;
            //正在运行则先释放
            if (m_service != null && m_service.ServerState == ServerState.Running)
            {
                m_service.Dispose();
            }
            // A new service is created each time; the old one is disposed above only if it was in
            // the Running state.
            m_service = new TcpService();

            m_service.Connecting += (client, e) => {
                //连接id为ip+port
                e.ID = $"{client.IP}:{client.Port}";
            };

            m_service.Received += Service_Received;

            m_service.Setup(new TouchSocketConfig()//载入配置     
                .SetListenIPHosts(new IPHost[] { new IPHost(port) })
                .ConfigureContainer(a =>
                {
                    // Library log output goes to a file logger named 冠鸿wifi.
                    a.SetSingletonLogger<LoggerGroup>(new LoggerGroup(new FileLogger("冠鸿wifi")));//添加一个日志注入
                }))
                .Start();//启动

            // The poll loop always starts; the three upload loops below start only if their config
            // flags are set.
            KeepRead();

            UpdateToDB();

            UpdateToMWS();

            UpdateToAGVCenter();

        }

        private void Service_Received(SocketClient client, ByteBlock byteBlock, IRequestInfo requestInfo)
        {
            //客户端发来数据，触发此方法。

            byte[] byteMsg = byteBlock.ToArray();

            // Only frames of at least 6 bytes with the expected fixed values at bytes 0, 1, 2, 4
            // and 5 are handled; byte 3 is not checked, and any other frame is dropped without a
            // log.
            if (byteMsg.Length >= 6 && byteMsg[0] == 0x01 && byteMsg[1] == 0x01 && byteMsg[2] == 0x01 && byteMsg[4] == 0x3D && byteMsg[5] == 0xC9)
            {
                //得到数据
                bool[] Input = PelvoToHandle.ReadData(byteMsg);

                // Every station configured with this client's ip gets the same input array.
                List<StationInfo> temp = FormMain.stationInfos.Where(t => t.ip == client.IP).ToList();
                foreach (StationInfo station in temp)
                {
                    // Each detail's lightIndex must be a valid position in Input; otherwise the
                    // station is skipped and the raw frame is logged. For example, with 8 inputs,
                    // a lightIndex of 8 skips the station.
                    if (Input == null || station.stationDetials.Any(t => t.lightIndex < 0 || t.lightIndex >= Input.Length))
                    {
                        Log.WriteLog($"{client.IP},数据长度不足," + ByteToStr(byteMsg), "数据解析异常Log");
                        continue;
                    }

                    // Marks the station online and records the time of its last reading.
                    station.eqStatus = true;
                    station.lastRefreshTime = DateTime.Now;
                    station.Input = Input;
                    // Each detail status becomes 1 or 0 from its input bit, so readings arriving
                    // here never yield -1.
                    station.stationDetials.ForEach(t => t.status = Input[t.lightIndex] ? 1 : 0);

                    // One try covers both monitors, so an exception in MonitorBtn also skips
                    // MonitorLight for that station; it is logged and the next station continues.
                    try
                    {
                        //监听按钮
                        this.MonitorBtn(station);

                        //监听信号灯
                        if (FormMain.appConfig.MonitorLight)
                            this.MonitorLight(station);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog($"{client.IP},异常！" + ex.Message, "处理按钮异常Log");
                    }

                }


            }
        }

        /// <summary>
        /// 写入信号灯数据并等待响应，返回的是成功与否
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="flag"></param>
        /// <param name="index"></param>
        public WebResponse WriteForWait(string ip, bool flag, int index)
        {
            // The success response is returned only when nothing throws; every failure (no client,
            // timeout, short or mismatched reply) is thrown to the caller.
            WebResponse response = new WebResponse().Success("");
            byte[] data = PelvoToHandle.WriteData(flag, index);
            var ids = m_service.GetIDs();
            // Takes the first connection whose ID starts with ip + ":"; if the same ip has several
            // connections, only that one is written.
            string id = ids.FirstOrDefault(t => t.StartsWith(ip + ":"));
            if (m_service.TryGetSocketClient(id, out var socketClient))
            {
                try
                {
                    // The waiting client sends the frame and blocks for the reply. It stops early
                    // if the client disconnects, and because ThrowBreakException is set, that stop
                    // throws.
                    IWaitingClient<SocketClient> newClient = socketClient.GetWaitingClient(new WaitingOptions
                    {
                        //发送和接收均经过适配器
                        AdapterFilter = AdapterFilter.AllAdapter,
                        //断开连接时中断等待
                        BreakTrigger = true,
                        //中断时抛出异常
                        ThrowBreakException = true
                    });

                    //发送设备指令
                    #region 尝试发送查询指令
                    byte[] result = newClient.SendThenReturn(data, 1500);

                    // The reply must be at least 6 bytes and must repeat the first 6 bytes of the
                    // request; for example, a reply that differs at byte 3 throws.
                    if (result.Length >= 6)
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            if (data[i] != result[i])
                            {
                                throw new Exception($"ip{ip}发送与响应不一致,send" + ByteToStr(data) + ",receive" + ByteToStr(result));
                            }
                        }
                    }
                    else
                    {
                        throw new Exception($"ip{ip}反馈数据异常," + ByteToStr(result));
                    }
                    #endregion

                }
                catch (TimeoutException)
                {
                    // A timeout is rethrown with the ip and the 1500 ms limit in the message.
                    throw new Exception(ip + "写入超时,1500ms");

                }
                catch (Exception ex)
                {
                    // The exceptions thrown above for a short or mismatched reply are caught here
                    // too and rethrown wrapped with the ip and "写入异常".
                    throw new Exception(ip + "写入异常," + ex.Message);
                }

            }
            else
            {
                // Reached when no connection matched the ip or the client could not be fetched.
                throw new Exception(ip + ",写入掉线！");
            }

            return response;
        }
        /// <summary>
        /// 写Hex数据转为string
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string ByteToStr(byte[] data)
        {
            // Each byte is written as uppercase hex without zero padding and followed by a space:
            // {0x01, 0x3D} gives "1 3D ". An empty array gives an empty string.
            var result = string.Empty;

            foreach (var item in data)
            {
                result += item.ToString("X") + " ";
            }

            return result;
        }

        /// <summary>
        /// 写入信号灯数据，返回的是成功与否
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="flag"></param>
        /// <param name="index"></param>
        public WebResponse Write(string ip, bool flag, int index)
        {
            // Sends without waiting for a reply and never throws; every failure is logged and
            // returned as an error response.
            WebResponse response = new WebResponse();
            try
            {
                byte[] data = PelvoToHandle.WriteData(flag, index);
                var ids = m_service.GetIDs();
                string id = ids.FirstOrDefault(t => t.StartsWith(ip + ":"));
                // No connection for this ip means no send; the error is logged and returned.
                if (string.IsNullOrEmpty(id))
                {
                    throw new Exception($"{ip},未链接，请检查！");
                }

                // The send is queued to the client by ID; success means only that the send did not
                // throw.
                m_service.Send(id, data);
                response = response.Success("");
            }
            catch (Exception ex)
            {
                Log.WriteLog($"{ip},位置{index},设置灯{flag}。失败！" + ex.Message, $"设置信号灯失败Log");
                response = response.Error(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// 批量写入数据
        /// </summary>
        /// <param name="ips"></param>
        /// <param name="type">1-关闭全部；2-开启全部；3-开启取货门</param>
        /// <returns></returns>
        public string SetMuchLight(List<string> ips, int type)
        {
            WebResponse response = new WebResponse();

            StringBuilder sb = new StringBuilder();
            // The connection IDs are read once for the whole batch, so a client that connects
            // midway is not seen.
            string[] ids = m_service.GetIDs();

            foreach (string ip in ips)
            {
                try
                {
                    string id = ids.FirstOrDefault(t => t.StartsWith(ip + ":"));
                    if (string.IsNullOrEmpty(id))
                    {
                        throw new Exception($"{ip},未链接，请检查！");
                    }
                    // Type 1 writes off to indexes 0 to 5, type 2 writes on to indexes 0 to 5,
                    // type 3 writes on only to indexes 1 and 4, and any other type sends nothing.
                    if (type == 1)
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            m_service.Send(id, PelvoToHandle.WriteData(false, i));
                        }
                    }
                    else if (type == 2)
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            m_service.Send(id, PelvoToHandle.WriteData(true, i));
                        }
                    }
                    else if (type == 3)
                    {
                        m_service.Send(id, PelvoToHandle.WriteData(true, 1));
                        m_service.Send(id, PelvoToHandle.WriteData(true, 4));
                    }

                }
                catch (Exception ex)
                {
                    // Each ip fails on its own: the error is logged and the batch moves on to the
                    // next ip.
                    Log.WriteLog($"【error】{ip},操作类型{type}失败！" + ex.Message, $"批量设置信号灯Log");

                }


            }

            // The returned text is whatever the builder holds; no text is appended to it in this
            // method.
            return sb.ToString();
        }

        /// <summary>
        /// 获取当前连接的ip数组
        /// </summary>
        public string[] IPs
        {
            get
            {
                // ids is null before the first poll pass fills it and after Close, so callers get
                // an empty array rather than null.
                if (ids == null)
                {
                    return new string[0];
                }

                // The port is stripped from each "ip:port" ID; an ip with two connections appears
                // twice.
                return ids.Select(t => t.Split(':')[0]).ToArray();
            }
        }

        public static List<base_ware_location> numll = new List<base_ware_location>() { };

        public class listsz
        {
            public int al { get; set; }
        }

        /// <summary>
        /// 定时轮询读取数据
        /// </summary>
        private void KeepRead()
        {
            // Always started, regardless of config; its replies arrive at Service_Received and
            // feed every other loop.
            Thread thread = new Thread(new ThreadStart(() =>
            {
                while (isRunning)
                {
                    try
                    {
                        // Refreshes the cached ID list that the IPs property reads.
                        ids = m_service.GetIDs();
                        foreach (string id in ids)
                        {
                            if (m_service.TryGetSocketClient(id, out var socketClient))
                            {
                                // The poll frame goes to every connected client; clients that are
                                // not I/O modules receive it too.
                                socketClient.Send(sendReadDatabuff);
                            }
                        }
                        // The pause is inside the try, so after a logged send failure the next
                        // pass starts without waiting.
                        Thread.Sleep(1000);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(ex.Message, $"发送模块请求失败Log");
                    }
                }

            }));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// The fixed request sent to each client every pass; its reply is recognised by the header
        /// check in Service_Received.
        /// </summary>
        private static byte[] sendReadDatabuff = new byte[] { 0x01, 0x01, 0x00, 0x00, 0x00, 0x04, 0x3D, 0xC9 };

        /// <summary>
        /// Clears the cached IDs so IPs returns empty, and disposes the shared listener. Then, in
        /// finally, clears the run flag, so every loop stops after its current pass even if
        /// disposal throws.
        /// </summary>
        public void Close()
        {
            try
            {
                ids = null;

                m_service?.Dispose();
            }
            catch
            {
            }
            finally
            {
                isRunning = false;
            }
        }

        /// <summary>
        /// Reports the state of the shared static listener, not of this instance alone.
        /// </summary>
        public bool IsRun()
        {
            return m_service.ServerState == ServerState.Running;
        }

        /// <summary>
        /// Static, so Close on any instance stops the loops of all instances, and the constructor
        /// turns them back on.
        /// </summary>
        private static bool isRunning = true;
    }
}
