using System.ServiceModel;

namespace KactusDiscovery
{
	/// <summary>
	/// Builds the WCF client channel of contract T to the application server at net.tcp://host:port.
	/// The binding is made in code, since a COM DLL has no configuration file of its own.
	/// </summary>
	public class ServiceWrapper<T>
	{
		public ServiceWrapper(string host, string port)
		{
			ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(string.Concat("net.tcp://", host, ":", port, "/KNmIcateWCF")));
			this.Channel = factory.CreateChannel();
		}

		public T Channel { get; private set; }
	}
}
