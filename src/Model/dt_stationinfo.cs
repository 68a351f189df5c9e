using FreeSql.DataAnnotations;
using System;
using System.ComponentModel.DataAnnotations;

namespace Socket测试工具.Model
{
    [Table(Name = "dt_stationinfo")]
    public class dt_stationinfo
    {
        /// <summary>
        /// 栋号|单元号|楼层|房间号|出入口  标识唯一防止出入口后期会有多个所以存在一个出入口对应多个通行证的情况中间用|符号分割
        /// </summary>
        [Column(Name = "stationCode"),Key]

        public string stationCode { get; set; }
        /// <summary>
        /// 业主通行权限 0 否 1 允许 2异常等待 3拥挤或者附近有障碍物
        /// </summary>
        public int getStatus { get; set; }
        /// <summary>
        /// 通行时间 通行超时后会变成拥挤或者附近有障碍物状态
        /// </summary>
        public DateTime? getLastTime { get; set; }
    }
}
