// Plain stand-in for the application server behind IKNmIcateWCF, for running the library here.
using System;
using System.ServiceModel;
using System.Threading;
using KNmIcateBD.ServiceReference;

namespace AppServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			ServiceHost host = Program.Open(args.Length > 0 ? args[0] : "8090");
			Console.WriteLine(string.Concat("Servidor de aplicaciones en ", host.Description.Endpoints[0].Address));
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Hosts KNmIcateWCF over net.tcp at localhost on the given port and opens it.
		/// </summary>
		public static ServiceHost Open(string port)
		{
			ServiceHost host = new ServiceHost(typeof(KNmIcateWCF));
			host.AddServiceEndpoint(typeof(IKNmIcateWCF), new NetTcpBinding(SecurityMode.None), string.Concat("net.tcp://localhost:", port, "/KNmIcateWCF"));
			host.Open();
			return host;
		}
	}
}
