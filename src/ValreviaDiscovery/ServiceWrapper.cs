using System.ServiceModel;

namespace ValreviaDiscovery
{
    /// <summary>
    /// Opens a channel to the back end: valueA is its host name and valueB its TCP port, and the
    /// endpoint is named after the contract.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
