/*
 * Wraps any payload as the data member of a request body.
 */
namespace Socket测试工具.Http
{
    /// <summary>
    /// 请求AGV调度的参数
    /// </summary>
    public class AgvRequest<T>
    {
        public AgvRequest(T data)
        {
            this.data = data;
        }

        public T data { get; set; }
    }
}
