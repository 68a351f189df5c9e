namespace Socket测试工具.Http
{
    /// <summary>
    /// 请求AGV调度的参数
    /// </summary>
    public class c<T>
    {
        public c(T data)
        {
            this.data = data;
        }

        public T data { get; set; }
    }
}
