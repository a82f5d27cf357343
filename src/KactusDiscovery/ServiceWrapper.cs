using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates the client channel of contract T for an endpoint given by its address and the name
    /// of its binding. Only netTcpBinding is supported, because the contract is sessionful.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string address, string bindingName)
        {
            if (bindingName != "netTcpBinding")
            {
                throw new NotSupportedException("Binding not supported: " + bindingName);
            }
            Channel = new ChannelFactory<T>(new NetTcpBinding(), new EndpointAddress(address)).CreateChannel();
        }
    }
}
