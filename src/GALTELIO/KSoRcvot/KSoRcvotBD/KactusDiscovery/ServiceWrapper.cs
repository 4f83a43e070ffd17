/*
 * Builds a WCF client channel over transport-secured net.tcp to servidor:puerto, at a path named
 * after T minus its first letter, e.g. IKSoRcvotWCF gives "/KSoRcvotWCF".
 */
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            string direccion = "net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name.Substring(1);
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), new EndpointAddress(direccion));
            Channel = factory.CreateChannel();
        }
    }
}
