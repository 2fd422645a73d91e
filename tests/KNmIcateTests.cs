using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using AppServer;
using KNmIcateBD;
using Midas;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Hosts the stand-in server on a free localhost port and logs a KNmIcate in, as the COM client does.
	/// </summary>
	public sealed class Session : IDisposable
	{
		/// <summary>
		/// Kept so that Restart can reopen the host on the same port, leaving the address the
		/// client was given unchanged.
		/// </summary>
		public readonly string Port;
		public readonly KNmIcate Client = new KNmIcate();
		public ServiceHost Host;

		public Session()
		{
			// Port 0 lets the system choose a free loopback port; the listener is stopped right
			// away so the host can bind that port.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			this.Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
			listener.Stop();
			this.Host = Program.Open(this.Port);
			this.Client.Set_Appserver("localhost", this.Port);
			object data;
			string error;
			// Logs in with a non-empty user and password, which the server accepts; the return
			// code is not checked here.
			this.Client.ProgramLogin(new object[] { "ana", "clave" }, out data, out error);
		}

		/// <summary>
		/// Drops every connection and opens a new host on the same port.
		/// </summary>
		public void Restart()
		{
			// Abort drops every open connection, so the client's existing channel stops working
			// and the new host starts with sessions that have not logged in.
			this.Host.Abort();
			this.Host = Program.Open(this.Port);
		}

		public void Dispose()
		{
			// Only the host is aborted here; the KNmIcate client itself is not disposed.
			this.Host.Abort();
		}
	}

	public class KNmIcateTests
	{
		/// <summary>
		/// Counts ProgramLogin lines in the shared call log; the lock is taken because server
		/// threads append to the same list.
		/// </summary>
		private static int Logins()
		{
			lock (KNmIcateWCF.Calls)
			{
				return KNmIcateWCF.Calls.Count(call => call.StartsWith("ProgramLogin"));
			}
		}

		[Fact]
		public void ProgramLoginReturnsTheUserOrTheServerText()
		{
			using (Session session = new Session())
			{
				object data;
				string error;
				Assert.Equal(0, session.Client.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
				Assert.Equal(new object[] { "ana" }, data);
				// An empty password gives return code 1 and the server's error text, while the
				// successful login above echoes the user back as the only item of data.
				Assert.Equal(1, session.Client.ProgramLogin(new object[] { "ana", "" }, out data, out error));
				Assert.Equal("Usuario o clave vacíos", error);
			}
		}

		[Fact]
		public void BuscarFechaServidorReturnsTheServerDate()
		{
			using (Session session = new Session())
			{
				// Allows one minute either side, since the server and the test read the clock at
				// different moments.
				Assert.InRange(session.Client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
			}
		}

		[Fact]
		public void EjecutarSQLRunsInTheAssignedCompany()
		{
			using (Session session = new Session())
			{
				IKNmIcate client = session.Client;
				object data;
				string error;
				// The company is held by the server session, so the EjecutarSQL below, made on the
				// same session, returns it after the statement.
				client.AsignaEmpresa(new object[] { "E01" });
				Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
				Assert.Equal(new object[] { "SELECT 1", "E01" }, data);
				Assert.NotEqual(0, client.EjecutarSQL(new object[] { "" }, out data, out error));
				Assert.NotEmpty(error);
			}
		}

		[Fact]
		public void GenericReturnsTheItemsAndTheirCount()
		{
			using (Session session = new Session())
			{
				object data;
				Assert.Equal(2, session.Client.Generic(new object[] { "uno", 2 }, out data));
				Assert.Equal(new object[] { "uno", 2 }, data);
			}
		}

		[Fact]
		public void BuscarPathProgramaArregloGivesAPathForEachProgram()
		{
			using (Session session = new Session())
			{
				object data;
				session.Client.BuscarPathProgramaArreglo(new object[] { "NOMINA", "TURNOS" }, "p=1", "ADM", "ana", out data);
				Assert.Equal(new object[] { "/ADM/ana/NOMINA?p=1", "/ADM/ana/TURNOS?p=1" }, data);
			}
		}

		[Fact]
		public void GenerarRMTReturnsTheCount()
		{
			using (Session session = new Session())
			{
				Assert.Equal(3, session.Client.GenerarRMT(new object[] { "a", "b", "c" }));
			}
		}

		[Fact]
		public void ActualizarSalidasReachesTheServer()
		{
			using (Session session = new Session())
			{
				session.Client.ActualizarSalidas("SALIDAS7");
				Assert.Contains("ActualizarSalidas \"SALIDAS7\"", KNmIcateWCF.Calls.ToArray());
			}
		}

		[Fact]
		public void AppliedUpdatesComeBackAsRecordsAndProviderNames()
		{
			using (Session session = new Session())
			{
				IAppServer appServer = session.Client;
				object owner = "cliente";
				object parameters = new object[] { "p" };
				int count;
				// The server answers null here, and the client hands it to the caller as
				// DBNull.Value.
				Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("Aplicados", Encoding.UTF8.GetBytes("uno;"), 0, out count, ref owner));
				appServer.AS_ApplyUpdates("Aplicados", Encoding.UTF8.GetBytes("dos;"), 0, out count, ref owner);
				// With Count 1 only the first delta ("uno;") comes back and count reports 1; the
				// second delta ("dos;") is left out.
				Assert.Equal("uno;", Encoding.UTF8.GetString((byte[])appServer.AS_GetRecords("Aplicados", 1, out count, 0, "SELECT", ref parameters, ref owner)));
				Assert.Equal(1, count);
				Assert.Contains("Aplicados", ((string)appServer.AS_GetProviderNames()).Split(';'));
			}
		}

		[Fact]
		public void ProviderCallsAnswerFromTheirInput()
		{
			using (Session session = new Session())
			{
				IAppServer appServer = session.Client;
				object owner = "cliente";
				object parameters = "p";
				int count;
				appServer.AS_ApplyUpdates("Entradas", new byte[] { 1 }, 0, out count, ref owner);
				// Echoed answers follow the server's Describe format: strings in quotes, arrays in
				// braces, so owner "cliente" comes back as {"Entradas", "cliente"}.
				Assert.Equal("{\"Entradas\", \"cliente\"}", appServer.AS_GetParams("Entradas", ref owner));
				Assert.Equal("{\"Entradas\", {\"a\", 1}}", appServer.AS_DataRequest("Entradas", new object[] { "a", 1 }));
				Assert.Equal("{\"Entradas\", \"fila\", 2, \"cliente\"}", appServer.AS_RowRequest("Entradas", "fila", 2, ref owner));
				// After AS_Execute the ref owner holds the command text that was sent.
				appServer.AS_Execute("Entradas", "DELETE", ref parameters, ref owner);
				Assert.Equal("DELETE", owner);
			}
		}

		[Fact]
		public void DisposeClosesTheChannel()
		{
			using (Session session = new Session())
			{
				session.Client.Dispose();
				Assert.Throws<COMException>(() => session.Client.BuscarFechaServidor());
			}
		}

		[Fact]
		public void EmptyValuesAreConvertedBeforeTheCall()
		{
			using (Session session = new Session())
			{
				IAppServer appServer = session.Client;
				object owner = null;
				object parameters = DBNull.Value;
				object data;
				int count;
				appServer.AS_ApplyUpdates("Vacios", new byte[] { 1 }, 0, out count, ref owner);
				// DBNull.Value arrives at the server as {""}; likewise Generic with DBNull sends
				// one item "", so it returns 1, and AS_GetRecords sends null CommandText as "" and
				// DBNull params as {""}, while the null owner stays null.
				Assert.Equal("{\"Vacios\", {\"\"}}", appServer.AS_DataRequest("Vacios", DBNull.Value));
				Assert.Equal(1, session.Client.Generic(DBNull.Value, out data));
				Assert.Equal(new object[] { "" }, data);
				appServer.AS_GetRecords("Vacios", 0, out count, 0, null, ref parameters, ref owner);
				Assert.Contains("AS_GetRecords {\"Vacios\", 0, 0, \"\", {\"\"}, null}", KNmIcateWCF.Calls.ToArray());
			}
		}

		[Fact]
		public void ServerFaultsReachTheCallerAsCOMException()
		{
			using (Session session = new Session())
			{
				object owner = null;
				// The FaultException text raised by the server becomes the COMException message
				// seen by the caller.
				COMException exception = Assert.Throws<COMException>(() => ((IAppServer)session.Client).AS_GetParams("Ausente", ref owner));
				Assert.Equal("Proveedor no encontrado: Ausente", exception.Message);
			}
		}

		[Fact]
		public void DroppedConnectionsReconnectAndLogInAgain()
		{
			using (Session session = new Session())
			{
				IAppServer appServer = session.Client;
				object owner = null;
				object parameters = "p";
				object data;
				string error;
				int count;
				// Baseline, because the static log already holds logins from earlier sessions and
				// tests.
				int logins = KNmIcateTests.Logins();
				session.Restart();
				Assert.Equal(0, session.Client.EjecutarSQL(new object[] { "SELECT 2" }, out data, out error));
				Assert.Equal("SELECT 2", ((object[])data)[0]);
				session.Restart();
				// Records written after a restart survive the next restart because the server
				// keeps providers statically, so AS_GetRecords with Count 0 returns all of them,
				// here the single byte 7.
				Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("Reconectado", new byte[] { 7 }, 0, out count, ref owner));
				session.Restart();
				Assert.Equal(new byte[] { 7 }, appServer.AS_GetRecords("Reconectado", 0, out count, 0, "", ref parameters, ref owner));
				// Each of the three restarts followed by a call adds exactly one ProgramLogin, so
				// the count grows by 3.
				Assert.Equal(logins + 3, KNmIcateTests.Logins());
				session.Restart();
				// After the fourth restart the test expects BuscarFechaServidor to fail with
				// COMException and no further login to be recorded.
				Assert.Throws<COMException>(() => session.Client.BuscarFechaServidor());
				Assert.Equal(logins + 3, KNmIcateTests.Logins());
			}
		}
	}
}
