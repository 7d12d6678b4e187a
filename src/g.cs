namespace TorlaTo
{
    /// <summary>
    /// PDU解码服务的请求体
    /// </summary>
    public class g<T>
    {
        public T data { get; set; }

        public g(T data)
        {
            this.data = data;
        }
    }
}
