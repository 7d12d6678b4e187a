namespace TorlaTo
{
    /// <summary>
    /// PDU解码服务的请求体
    /// </summary>
    public class PduRequest<T>
    {
        public T data { get; set; }

        public PduRequest(T data)
        {
            this.data = data;
        }
    }
}
