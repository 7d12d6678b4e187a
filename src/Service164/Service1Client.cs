/*
 * WCF client for a remote service with two operations, CheckUser and CheckCustomer, each forwarded
 * to the ClientBase channel. The parameterless constructor takes its endpoint from the application
 * configuration entry for contract Service164.IService1. The other constructor names an endpoint
 * configuration and an address explicitly.
 */
using System.ServiceModel;

namespace Service164
{
    /// <summary>
    /// 傲发授权服务的服务引用（服务端不在本程序内）
    /// </summary>
    [ServiceContract(ConfigurationName = "Service164.IService1")]
    public interface IService1
    {
        [OperationContract]
        string CheckUser(string user, string password);

        [OperationContract]
        int CheckCustomer(string user, string mac, string enterid);
    }

    public class Service1Client : ClientBase<IService1>, IService1
    {
        public Service1Client()
        {
        }

        public Service1Client(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public string CheckUser(string user, string password)
        {
            return Channel.CheckUser(user, password);
        }

        public int CheckCustomer(string user, string mac, string enterid)
        {
            return Channel.CheckCustomer(user, mac, enterid);
        }
    }
}
