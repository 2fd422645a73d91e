/*
 * Lets COM clients use a session-based WCF service. KNmIcate exposes the IKNmIcate calls and the
 * Midas.IAppServer AS_ calls, and passes each one to the channel held in com. Set_Appserver must
 * run first to create that channel. ProgramLogin records its input so that InicializaServer can
 * later rebuild the channel and log in again. Some calls handle a CommunicationException, and a
 * few also a TimeoutException, by reconnecting this way and repeating the call once. Elsewhere
 * those failures, and every server fault, become a COMException, except in ProgramLogin, which
 * returns 1.
 */
using KactusDiscovery;
using KNmIcateBD.ServiceReference;
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmIcateBD
{
	/// <summary>
	/// AutoDual exposes every public member through a class interface, including the AS_ calls of
	/// Midas.IAppServer. The ProgId lets COM clients create the object by name.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("E05921A8-8E6B-4274-91F0-8E8E5104C81D")]
	[ProgId("KNmIcateBD.KNmIcate")]
	public class KNmIcate : IKNmIcate, Midas.IAppServer, IDisposable
	{
		/// <summary>
		/// Fixed user text. Several paths that do not retry put it after the exception type name in
		/// place of the WCF message.
		/// </summary>
		private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
		/// <summary>
		/// Channel to the WCF service. It stays null until Set_Appserver runs, so an earlier call
		/// fails with a NullReferenceException, which the general catch turns into a COMException.
		/// </summary>
		private IKNmIcateWCF com;
		/// <summary>
		/// Login input kept by ProgramLogin and sent again by InicializaServer on each reconnect.
		/// </summary>
		private object g_data_in;
		/// <summary>
		/// Receives the data output of the login that InicializaServer sends again.
		/// </summary>
		private object g_data_out;
		/// <summary>
		/// Error text from that repeated login, used as the COMException message when the login
		/// returns 1.
		/// </summary>
		private string g_Txterror;
		/// <summary>
		/// Endpoint kept by Set_Appserver so that InicializaServer can rebuild the channel to the
		/// same server.
		/// </summary>
		private string g_host;
		private string g_port;

		public KNmIcate()
		{
		}

		/// <summary>
		/// Reconnects after a dropped connection. The channel has to be rebuilt before the login,
		/// because a new channel opens a new session and the login must run on it. Only a return
		/// value of 1 throws; any other code lets the caller go on and repeat its own call.
		/// </summary>
		private void InicializaServer()
		{
			Set_Appserver(this.g_host, this.g_port);
			int num = ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror);
			if (num == 1)
			{
				throw new COMException(this.g_Txterror);
			}
		}

		/// <summary>
		/// Both values are stored so InicializaServer can rebuild the channel after a fault. Each
		/// call releases the old channel, as Dispose does, and creates a new one.
		/// </summary>
		public void Set_Appserver(string host, string port)
		{
			this.g_host = host;
			this.g_port = port;
			this.Dispose();
			ServiceWrapper<IKNmIcateWCF> serviceWrapper = new ServiceWrapper<IKNmIcateWCF>(host, port);
			this.com = serviceWrapper.Channel;
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			// FaultException derives from CommunicationException, so its handler has to stay
			// first. If it were moved lower, a server-side fault would cause a reconnect and a
			// second call.
			try
			{
				object obj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				// A null result is mapped to DBNull.Value, so the COM caller receives a Null
				// variant. This applies on the retry paths too.
				if (obj == null)
				{
					return System.DBNull.Value;
				}
				return obj;
			}
			catch (FaultException faultException)
			{
				throw new COMException(faultException.Message);
			}
			catch (CommunicationException)
			{
				// The repeated call runs inside the catch block. If it fails as well, its
				// exception reaches the COM caller unchanged and is not wrapped by the handlers
				// below.
				this.InicializaServer();
				object obj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (obj == null)
				{
					return System.DBNull.Value;
				}
				return obj;
			}
			catch (TimeoutException)
			{
				// A timeout here also leads to a reconnect and one more attempt, the same as a
				// connection failure.
				this.InicializaServer();
				object obj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (obj == null)
				{
					return System.DBNull.Value;
				}
				return obj;
			}
			catch (Exception exception)
			{
				throw new COMException(string.Concat(exception.GetType().FullName, exception.Message));
			}
		}

		public object AS_DataRequest(string ProviderName, object Data)
		{
			object[] objArray;
			// A DBNull argument becomes a one-element array holding an empty string. Any other
			// value must be an object[]; because the cast runs before the try, a wrong type
			// escapes as an InvalidCastException.
			if (!(Data is System.DBNull))
			{
				objArray = (object[])Data;
			}
			else
			{
				objArray = new object[] { "" };
			}
			try
			{
				return this.com.AS_DataRequest(ProviderName, objArray);
			}
			catch (FaultException faultException)
			{
				throw new COMException(faultException.Message);
			}
			catch (CommunicationException)
			{
				this.InicializaServer();
				return this.com.AS_DataRequest(ProviderName, objArray);
			}
			catch (TimeoutException timeoutException)
			{
				// A timeout is not retried here, unlike a connection failure.
				throw new COMException(string.Concat(timeoutException.GetType().FullName, this.Message));
			}
			catch (Exception exception)
			{
				throw new COMException(string.Concat(exception.GetType().FullName, exception.Message));
			}
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			try
			{
				this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (FaultException faultException)
			{
				throw new COMException(faultException.Message);
			}
			catch (CommunicationException communicationException)
			{
				// Nothing is retried in AS_Execute. A connection failure is reported with its own
				// message and without a type name.
				throw new COMException(communicationException.Message);
			}
			catch (TimeoutException timeoutException)
			{
				throw new COMException(string.Concat(timeoutException.GetType().FullName, this.Message));
			}
			catch (Exception exception)
			{
				throw new COMException(string.Concat(exception.GetType().FullName, exception.Message));
			}
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			try
			{
				return this.com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (FaultException faultException)
			{
				throw new COMException(faultException.Message);
			}
			catch (CommunicationException)
			{
				this.InicializaServer();
				return this.com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException timeoutException)
			{
				throw new COMException(string.Concat(timeoutException.GetType().FullName, this.Message));
			}
			catch (Exception exception)
			{
				throw new COMException(string.Concat(exception.GetType().FullName, exception.Message));
			}
		}

		public object AS_GetProviderNames()
		{
			try
			{
				return this.com.AS_GetProviderNames();
			}
			catch (FaultException faultException)
			{
				throw new COMException(faultException.Message);
			}
			catch (CommunicationException)
			{
				// Same reconnect and single retry as AS_GetParams and AS_RowRequest; timeouts are
				// reported, not retried.
				this.InicializaServer();
				return this.com.AS_GetProviderNames();
			}
			catch (TimeoutException timeoutException)
			{
				throw new COMException(string.Concat(timeoutException.GetType().FullName, this.Message));
			}
			catch (Exception exception)
			{
				throw new COMException(string.Concat(exception.GetType().FullName, exception.Message));
			}
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
			// The contract takes a string and an object[], so null text and DBNull params are
			// replaced before the call.
			if (CommandText == null)
			{
				CommandText = "";
			}
			if (Params is System.DBNull)
			{
				Params = "";
			}
			object[] pars = null;
			// An array is sent as it is, and any other value is wrapped. For example, Params = 5
			// gives pars = { 5 }, and DBNull, already turned into "", gives { "" }.
			if (Params is object[] && !(Params is System.DBNull))
			{
				pars = (object[])Params;
			}
			else
			{
				pars = new object[] { Params };
			}
			try
			{
				object obj = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pars, ref OwnerData);
				// Whatever the service writes back into pars is not copied to the caller. On every
				// successful path, Params comes back as an empty string.
				Params = "";
				return obj;
			}
			catch (FaultException faultException)
			{
				throw new COMException(faultException.Message);
			}
			catch (CommunicationException)
			{
				this.InicializaServer();
				object obj = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pars, ref OwnerData);
				Params = "";
				return obj;
			}
			catch (TimeoutException)
			{
				// Unlike AS_DataRequest, a timeout here also leads to a reconnect and a retry.
				this.InicializaServer();
				object obj = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pars, ref OwnerData);
				Params = "";
				return obj;
			}
			catch (Exception exception)
			{
				throw new COMException(string.Concat(exception.GetType().FullName, exception.Message));
			}
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			try
			{
				return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (FaultException faultException)
			{
				throw new COMException(faultException.Message);
			}
			catch (CommunicationException)
			{
				this.InicializaServer();
				return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException timeoutException)
			{
				throw new COMException(string.Concat(timeoutException.GetType().FullName, this.Message));
			}
			catch (Exception exception)
			{
				throw new COMException(string.Concat(exception.GetType().FullName, exception.Message));
			}
		}

		public System.DateTime BuscarFechaServidor()
		{
			try
			{
				return this.com.BuscarFechaServidor();
			}
			catch (FaultException faultException)
			{
				throw new COMException(faultException.Message);
			}
			catch (CommunicationException communicationException)
			{
				// Connection failures are not retried here. The type name and the fixed text are
				// joined by two spaces, as in the methods below that do not retry.
				throw new COMException(string.Concat(communicationException.GetType().FullName, "  ", this.Message));
			}
			catch (TimeoutException timeoutException)
			{
				throw new COMException(string.Concat(timeoutException.GetType().FullName, "  ", this.Message));
			}
			catch (Exception exception)
			{
				throw new COMException(string.Concat(exception.GetType().FullName, "  ", exception.Message));
			}
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			try
			{
				this.com.ActualizarSalidas(pStCodProg);
			}
			catch (FaultException faultException)
			{
				throw new COMException(faultException.Message);
			}
			catch (CommunicationException communicationException)
			{
				throw new COMException(string.Concat(communicationException.GetType().FullName, "  ", this.Message));
			}
			catch (TimeoutException timeoutException)
			{
				throw new COMException(string.Concat(timeoutException.GetType().FullName, "  ", this.Message));
			}
			catch (Exception exception)
			{
				throw new COMException(string.Concat(exception.GetType().FullName, "  ", exception.Message));
			}
		}

		public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
		{
			try
			{
				// The cast is inside the try, so a non-array argument reaches the caller as a
				// COMException that names InvalidCastException.
				object[] arrPrograma = (object[])pArrPrograma;
				object[] dataOut;
				this.com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOut);
				pDataOUT = dataOut;
			}
			catch (FaultException faultException)
			{
				throw new COMException(faultException.Message);
			}
			catch (CommunicationException communicationException)
			{
				throw new COMException(string.Concat(communicationException.GetType().FullName, "  ", this.Message));
			}
			catch (TimeoutException timeoutException)
			{
				throw new COMException(string.Concat(timeoutException.GetType().FullName, "  ", this.Message));
			}
			catch (Exception exception)
			{
				throw new COMException(string.Concat(exception.GetType().FullName, "  ", exception.Message));
			}
		}

		public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
		{
			object[] objArray;
			object[] dataOut;
			int num;
			try
			{
				objArray = (object[])pDataIN;
				num = this.com.EjecutarSQL(objArray, out dataOut, out pStError);
				pDataOUT = dataOut;
				return num;
			}
			catch (FaultException faultException)
			{
				throw new COMException(faultException.Message);
			}
			catch (CommunicationException)
			{
				// Reconnects and repeats the SQL call once. pDataOUT and pStError then come from
				// the repeated call.
				this.InicializaServer();
				objArray = (object[])pDataIN;
				num = this.com.EjecutarSQL(objArray, out dataOut, out pStError);
				pDataOUT = dataOut;
				return num;
			}
			catch (TimeoutException)
			{
				this.InicializaServer();
				objArray = (object[])pDataIN;
				num = this.com.EjecutarSQL(objArray, out dataOut, out pStError);
				pDataOUT = dataOut;
				return num;
			}
			catch (Exception exception)
			{
				throw new COMException(string.Concat(exception.GetType().FullName, "  ", exception.Message));
			}
		}

		public int GenerarRMT(object pDataIN)
		{
			try
			{
				// A non-array argument fails in this cast and is reported through the general
				// catch.
				object[] objArray = (object[])pDataIN;
				return this.com.GenerarRMT(objArray);
			}
			catch (FaultException faultException)
			{
				throw new COMException(faultException.Message);
			}
			catch (CommunicationException communicationException)
			{
				throw new COMException(string.Concat(communicationException.GetType().FullName, "  ", this.Message));
			}
			catch (TimeoutException timeoutException)
			{
				throw new COMException(string.Concat(timeoutException.GetType().FullName, "  ", this.Message));
			}
			catch (Exception exception)
			{
				throw new COMException(string.Concat(exception.GetType().FullName, "  ", exception.Message));
			}
		}

		public void AsignaEmpresa(object pDataIN)
		{
			try
			{
				object[] objArray = (object[])pDataIN;
				this.com.AsignaEmpresa(objArray);
			}
			catch (FaultException faultException)
			{
				throw new COMException(faultException.Message);
			}
			catch (CommunicationException communicationException)
			{
				throw new COMException(string.Concat(communicationException.GetType().FullName, "  ", this.Message));
			}
			catch (TimeoutException timeoutException)
			{
				throw new COMException(string.Concat(timeoutException.GetType().FullName, "  ", this.Message));
			}
			catch (Exception exception)
			{
				throw new COMException(string.Concat(exception.GetType().FullName, "  ", exception.Message));
			}
		}

		/// <summary>
		/// Stores the input before the call so later reconnects repeat this login, even when the
		/// login itself fails. On a connection or timeout failure it returns 1 with the exception
		/// text and does not throw, so InicializaServer raises it and does not retry.
		/// </summary>
		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{
				this.g_data_in = p_data_in;
				object[] obj = (object[])p_data_in;
				object[] dataOut;
				int num = this.com.ProgramLogin(obj, out dataOut, out p_txtError);
				p_data_out = dataOut;
				return num;
			}
			catch (FaultException faultException)
			{
				throw new COMException(faultException.Message);
			}
			catch (CommunicationException communicationException)
			{
				// When the service cannot be reached, the out data is a boxed 0, not an array.
				p_data_out = 0;
				p_txtError = communicationException.Message;
				return 1;
			}
			catch (TimeoutException timeoutException)
			{
				p_data_out = 0;
				p_txtError = timeoutException.Message;
				return 1;
			}
			catch (Exception exception)
			{
				// Only the message is passed on here, without the exception type name that the
				// other methods put in front.
				throw new COMException(exception.Message);
			}
		}

		public int Generic(object pDataIN, out object pDataOUT)
		{
			object[] objArray;
			// As in AS_DataRequest, DBNull becomes { "" } and the cast runs outside the try.
			if (!(pDataIN is System.DBNull))
			{
				objArray = (object[])pDataIN;
			}
			else
			{
				objArray = new object[] { "" };
			}
			try
			{
				object[] dataOut;
				int num = this.com.Generic(objArray, out dataOut);
				pDataOUT = dataOut;
				return num;
			}
			catch (FaultException faultException)
			{
				throw new COMException(faultException.Message);
			}
			catch (CommunicationException communicationException)
			{
				// Neither failure is retried. The type name runs straight into the fixed text with
				// no separator.
				throw new COMException(string.Concat(communicationException.GetType().FullName, this.Message));
			}
			catch (TimeoutException timeoutException)
			{
				throw new COMException(string.Concat(timeoutException.GetType().FullName, this.Message));
			}
			catch (Exception exception)
			{
				throw new COMException(string.Concat(exception.GetType().FullName, exception.Message));
			}
		}

		private void OnChannelFaulted(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// A faulted channel has to be aborted, because calling Close on it throws. Set_Appserver
		/// releases the channel it replaces the same way.
		/// </summary>
		public void Dispose()
		{
			// Does nothing if Set_Appserver has never run.
			if (this.com != null)
			{
				IClientChannel channel = (IClientChannel)this.com;
				if (channel.State == CommunicationState.Faulted)
				{
					channel.Abort();
				}
				else
				{
					channel.Close();
				}
			}
		}
	}
}
