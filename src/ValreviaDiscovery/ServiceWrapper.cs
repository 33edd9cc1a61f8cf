using System.ServiceModel;

namespace ValreviaDiscovery
{
    /// <summary>
    /// Opens a channel to the back end at the given host name and TCP port; the endpoint is named
    /// after the contract.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string host, string port)
        {
            var address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
