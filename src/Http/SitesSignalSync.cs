namespace Socket测试工具.Http
{
    /// <summary>
    /// 同步到WMS的站点信号
    /// </summary>
    public class SitesSignalSync
    {
        /// <summary>
        /// 仓库编码，Z01正极、F01负极
        /// </summary>
        public string wareHouseCode { get; set; }
        /// <summary>
        /// 站点编码（地轨agv地址）
        /// </summary>
        public string locationCode { get; set; }
        /// <summary>
        /// 站点在线 0掉线 1在线
        /// </summary>
        public int siteState { get; set; }
        /// <summary>
        /// 站点状态 -1掉线 0无货 1有货
        /// </summary>
        public int siteStatus { get; set; }
    }
}
