namespace Socket测试工具.Http
{
    /// <summary>
    /// WMS接口返回
    /// </summary>
    public class Reposense
    {
        /// <summary>
        /// 1成功 0失败
        /// </summary>
        public string code { get; set; }
    }
}
