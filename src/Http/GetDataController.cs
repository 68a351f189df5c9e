/*
 * Serves HTTP query handlers that read stations from the shared static FormMain.stationInfos list
 * and drive them through FormMain.pelvoTo. Most handlers fill a WebResponse with success or error
 * and return it as JSON, while SetDoor returns bare status strings instead. Stations are matched
 * by their group field, and most handlers also require isLight to pick the entry whose ip receives
 * the writes. Door states are read back from each station's stationDetials entries, looked up by
 * stationIndex. GetConnectInfos and Reset share FormMain.startServerTime and the per-station
 * counters, so calling Reset restarts what GetConnectInfos reports.
 */
using Newtonsoft.Json;
using Socket测试工具.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mime;

namespace Socket测试工具.Http
{
    public class GetDataController
    {
        /// <summary>
        /// Returns every station of the requested group as the data payload. A missing "group" key
        /// throws KeyNotFoundException, and a null list or an unmatched group both raise the
        /// not-configured error, so these failures come back as JSON with status false.
        /// </summary>
        internal string getShowGroupInfo(Dictionary<string, string> query)
        {
            WebResponse webResponse = new WebResponse();
            try
            {
                string groupName = query["group"];
                // The ?. lets a null station list fall through to the same error as an unknown
                // group.
                List<StationInfo> groupInfo = FormMain.stationInfos?.Where(t=>t.group== groupName).ToList();
                if (groupInfo == null || groupInfo.Count == 0)
                {
                    throw new Exception("未配置组:" + groupName + "!");
                }
                webResponse.Success(groupInfo);
            }
            catch(Exception ex)
            {
                webResponse.Error(ex.Message);
            }
            string write = JsonConvert.SerializeObject(webResponse);
            return write;
        }

        /// <summary>
        /// Drives one indexed output on the group's light station. "flag" equal to "1" means true
        /// and any other value means false, and "index" must parse as an integer:
        /// group=A&amp;flag=1&amp;index=2 passes (ip, true, 2) to pelvoTo.Write. A false status
        /// from Write is returned with Write's own message.
        /// </summary>
        public string SetLight(Dictionary<string, string> query)
        {
            WebResponse webResponse = new WebResponse();
            try
            {
                var info = FormMain.stationInfos.FirstOrDefault(t => t.group == query["group"] && t.isLight);
              
                if (info == null)
                {
                    throw new Exception("组不存在，或未配置信号灯ip！");
                }
                // This check runs after the station lookup, so an unknown group is reported before
                // a stopped service.
                if (FormMain.pelvoTo == null)
                {
                    throw new Exception("服务未启动！");
                }
               
                var sendRes = FormMain.pelvoTo.Write(info.ip, query["flag"] == "1", int.Parse(query["index"]));
                if (!sendRes.status)
                {
                    throw new Exception(sendRes.message);
                }
                webResponse.Success();
            }
            catch(Exception ex)
            {
                webResponse.Error(ex.Message);
            }
            return JsonConvert.SerializeObject(webResponse);
        }
        /// <summary>
        /// Lists each distinct group name once. If anything throws, the catch leaves the response
        /// at its defaults, so the JSON carries status false with a null message and null data.
        /// </summary>
        public string GetGroupList()
        {
            WebResponse webResponse = new WebResponse();
            try
            {
                webResponse.Success(FormMain.stationInfos.Select(t => t.group).Distinct().ToList());
            }
            catch(Exception ex)
            {

            }
            string write = JsonConvert.SerializeObject(webResponse);
            return write;
        }
        /// <summary>
        /// Targets every distinct ip among stations whose eqStatus and isLight are set and whose
        /// group contains "key" as a substring. Each character of "lights" is one index: lights=013
        /// with flag=1 writes (ip, true, 0), (ip, true, 1) and (ip, true, 3) to each ip. Write
        /// results are not checked, so success means only that no exception occurred.
        /// </summary>
        public string SetAllLight(Dictionary<string, string> query)
        {
            WebResponse webResponse = new WebResponse();
            try
            {
                bool flag = query["flag"] == "1";
                string key = query["key"];
                string lights = query["lights"];
                // The non-short-circuit & evaluates group.Contains for every station, not only for
                // those already passing both flags.
                var appointInfos = FormMain.stationInfos.Where(t => t.eqStatus &
                t.isLight &
                t.group.Contains(key))
                    .Select(t => t.ip)
                    .Distinct();
               
                foreach (var ip in appointInfos)
                {
                    foreach (var i in lights)
                    {
                        // A character that is not a digit throws FormatException here, after
                        // earlier writes have already gone out, and the response then reports the
                        // error.
                        FormMain.pelvoTo.Write(ip, flag, int.Parse(i.ToString()));
                    }
                }
                webResponse.Success();
            }
            catch (Exception ex)
            {
                webResponse.Error(ex.Message);
            }

            string write = JsonConvert.SerializeObject(webResponse);
            return write;
        }
        /// <summary>
        /// JSON body accepted by doorsignal. DoorName is matched against a station group, and
        /// R_comErr selects an open or a close request.
        /// </summary>
        public class Doordetails
        {
            /// <summary>
            /// Parsed with Convert.ToBoolean: "true" or "false" in any letter case works, null
            /// reads as false (a close request), and any other text throws, which doorsignal
            /// reports as an error.
            /// </summary>
            public string R_comErr { get; set; }
            public string DoorName { get; set; }
        }
        //外围写plc请求地址
        public string doorsignal(string query)
        {
            // Takes a JSON Doordetails body, finds the group's light station, and opens or closes
            // the door. Replies use Success(data, msg), so status stays true and the outcome lives
            // in data: false when the door reads -1 (offline), 2 when it is open in place, 3 when
            // it is not in place. Door states come from stationDetials entries, index 4 and 6 on
            // the open path and index 5 on the close path.
            WebResponse webResponse = new WebResponse();
            try
            {
                Doordetails Door = JsonConvert.DeserializeObject<Doordetails>(query);
                // Only the group's isLight entry is used: its ip receives the writes and its
                // stationDetials hold the states.
                StationInfo stationInfo = FormMain.stationInfos.FirstOrDefault(t => t.group == Door.DoorName && t.isLight);
                if (stationInfo == null)
                {
                    webResponse.Error("未找到门的地址");
                    return   JsonConvert.SerializeObject(webResponse);
                }
                //开门请求
                if (Convert.ToBoolean( Door.R_comErr))
                {
                    // This one literally named group consults index 4 first. When index 4 reads 0
                    // the door is opened without condition; when it reads 1 the door is opened
                    // only if index 6 already reads 1.
                    if (stationInfo.group == "组装风铃门前门")
                    {
                        // Find returns null when no entry has this index. The following status
                        // read then throws, and the catch turns it into an error reply.
                        var DetialsInfo= stationInfo.stationDetials.Find(d => d.stationIndex == 4);
                        if (DetialsInfo.status==0)//关门状态
                        {
                               
                            // The open path uses WriteForWait and the close path uses plain Write.
                            // Index 6 is read after this call returns.
                            FormMain.pelvoTo.WriteForWait(stationInfo.ip, true, 0);//开门
                            var DoorInfo= stationInfo.stationDetials.Find(d => d.stationIndex == 6);
                            if (DoorInfo.status == -1)//如果门掉线了
                            {
                                webResponse.Success(false, "自动门掉线");
                            }
                            else if (DoorInfo.status == 1)  
                            {
                                webResponse.Success(2, "开门到位");
                            }
                            else 
                            { 
                              webResponse.Success(3, "门未到位");
                            }

                        }
                        else if (DetialsInfo.status==1)//说明有sensor1亮
                        {
                            var DoorInfo = stationInfo.stationDetials.Find(d => d.stationIndex == 6);
                            if (DoorInfo.status == -1)//如果门掉线了
                            {
                                webResponse.Success(false, "自动门掉线");
                            }
                            else if (DoorInfo.status == 1)
                            {
                                FormMain.pelvoTo.WriteForWait(stationInfo.ip, true, 0);//开门
                                // Index 6 is looked up again after the write, so the reply
                                // reflects the entry as found after WriteForWait.
                                var Doorrockinfo = stationInfo.stationDetials.Find(d => d.stationIndex == 6);
                                if (Doorrockinfo.status == -1)//如果门掉线了
                                {
                                    webResponse.Success(false, "自动门掉线");
                                    
                                }
                                
                                    if (Doorrockinfo.status == 1)
                                    {
                                        webResponse.Success(2, "开门到位");
                                    }
                                    else
                                    {
                                        webResponse.Success(3, "门未到位");
                                    }
                                
                            }
                            else { webResponse.Success(3, "门未到位"); }

                        }
                       

                    }

                    else
                    {
                        // Other groups decide by index 6 alone: -1 reports offline without
                        // writing, and 0 or 1 opens the door and then reports from the same
                        // entry's status.
                        var DoorInfo = stationInfo.stationDetials.Find(d => d.stationIndex == 6);

                        if (DoorInfo.status == -1)//如果门掉线了
                        {
                            webResponse.Success(false, "自动门掉线");
                        }
                        else if (DoorInfo.status == 1)
                        {
                            FormMain.pelvoTo.WriteForWait(stationInfo.ip, true, 0);//开门
                            if (DoorInfo.status == 1)
                            {
                                webResponse.Success(2, "开门到位");
                            }
                            else
                            {
                                webResponse.Success(3, "门未到位");
                            }
                        }
                        else if (DoorInfo.status == 0)
                        {
                            FormMain.pelvoTo.WriteForWait(stationInfo.ip, true, 0);//开门
                            if (DoorInfo.status != 1)
                            {
                                webResponse.Success(3, "门未到位");
                            }
                            else { webResponse.Success(2, "开门到位"); }
                        }
                        
                    }
                }
                else //关门请求
                {
                        // Closing writes false to index 0 before reading index 5. Any status other
                        // than -1 answers with code 3.
                        FormMain.pelvoTo.Write(stationInfo.ip, false, 0);
                        var DoorInfo = stationInfo.stationDetials.Find(d => d.stationIndex == 5);
                      
                        if (DoorInfo.status == -1)//如果门掉线了
                        {
                            webResponse.Success(false, "自动门掉线");
                        }
                        else
                        {
                        webResponse.Success(3, "关门未到位");
                        }
                }
               
            }
            catch (Exception ex)
            {
                // Failures are logged before replying. Error returns the same object, so it
                // serializes inline.
                Log.WriteLog(ex.Message,"自动门请求异常");
                return JsonConvert.SerializeObject(webResponse.Error(ex.Message));
            }
            return JsonConvert.SerializeObject(webResponse);
        }

        /// <summary>
        /// Drives a door by group code and answers with bare strings, not JSON: "timeout",
        /// "notexist", "error" or a state digit. status=1 writes true to index 0 and false to index
        /// 1, and status=0 does the reverse. Other values write nothing but still report the state.
        /// Unlike the other handlers, isLight is not checked, and the first station of the group is
        /// used.
        /// </summary>
        internal string SetDoor(Dictionary<string, string> query)
        {
            try
            {
                string doorCode = query["code"];
                string operateFlag = query["status"];
                var info = FormMain.stationInfos
                    .Where(t =>  t.group == doorCode)
                    .FirstOrDefault();
                if (info != null)
                {
                    // A station not refreshed within 6 seconds gets no writes. A last refresh 7 s
                    // ago gives 7 > 6, so the reply is "timeout".
                    if ((DateTime.Now- info.lastRefreshTime).TotalSeconds > 6)
                    {
                        return "timeout";
                    }
                    if (operateFlag == "1")
                    {
                        FormMain.pelvoTo.Write(info.ip, true, 0);
                        FormMain.pelvoTo.Write(info.ip, false, 1);
                    }
                    else if (operateFlag == "0")
                    {
                        FormMain.pelvoTo.Write(info.ip, false, 0);
                        FormMain.pelvoTo.Write(info.ip, true, 1);
                    }
                    // The state digit comes from the station inputs. It is "3" by default and "2"
                    // when Input[0] is set. It is "1" when Input[1] is set, which wins over
                    // Input[0], so both set gives "1".
                    string str = "3";
                    if (info.Input[0])
                        str = "2";
                    if (info.Input[1])
                        str = "1";
                    return str;
                }
                return "notexist";
            }
            catch
            {
                // Missing query keys, a null station list and an Input with fewer than two entries
                // all end here.
                return "error";
            }

           
        }

        /// <summary>
        /// Reports the uptime plus one entry per distinct ip. When several stations share an ip,
        /// disconnectCount is their maximum. online requires every one of them to have a
        /// lastRefreshTime other than DateTime.MinValue and the first of them to have eqStatus set.
        /// </summary>
        public string GetConnectInfos()
        {
            WebResponse webResponse = new WebResponse();
            if (FormMain.pelvoTo == null || !FormMain.pelvoTo.IsRun())
            {
                webResponse.Error("服务未启动！");
            }
            else
            {
                // The projection is lazy, so it is enumerated when JsonConvert serializes the
                // response and reads the station list at that moment.
                var stationInfos = FormMain.stationInfos
                    .GroupBy(t => t.ip)
                    .Select(t => new
                    {
                        ip = t.Key,
                        disconnectCount = t.Max(m => m.disconnectCount),
                        online = t.Min(m => m.lastRefreshTime) != DateTime.MinValue &&
                        t.FirstOrDefault().eqStatus
                    });
                // Minutes since startServerTime with two decimals in the current culture: 90
                // seconds gives 1.50.
                string total = (DateTime.Now - FormMain.startServerTime).TotalMinutes.ToString("f2");
                webResponse.Success(new { total, info = stationInfos }, "");
            }
                
            return JsonConvert.SerializeObject(webResponse);
        }



        /// <summary>
        /// Restarts the values GetConnectInfos reports. Uptime counts from now, and every station's
        /// disconnectCount returns to 0 and eqStatus to false, so every ip shows offline until
        /// eqStatus is set again. There is no try block, so a null station list throws to the
        /// caller.
        /// </summary>
        public string Reset()
        {
            WebResponse webResponse = new WebResponse();
            FormMain.startServerTime = DateTime.Now;
            FormMain.stationInfos.ForEach(t=>
            {
                t.disconnectCount = 0;
                t.eqStatus = false;

            });
            
            return  JsonConvert.SerializeObject(webResponse.Success());

        }
       
    }
}
