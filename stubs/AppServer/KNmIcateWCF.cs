// Plain stand-in for the application server behind IKNmIcateWCF: it answers every call from what it
// receives. Mono's WCF ignores [ServiceKnownType], so slots typed object are answered with strings,
// numbers or byte[] (MIDAS data packets), never with object[].
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmIcateBD.ServiceReference;

namespace AppServer
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class KNmIcateWCF : IKNmIcateWCF
	{
		/// <summary>
		/// One line for each call received: the operation and its input.
		/// </summary>
		public static readonly List<string> Calls = new List<string>();

		/// <summary>
		/// Records of each provider, shared by all sessions so they outlive a reconnect.
		/// </summary>
		private static readonly Dictionary<string, List<byte[]>> Providers = new Dictionary<string, List<byte[]>>();

		private bool logged;
		private string company;

		private static string Describe(object value)
		{
			if (value is byte[])
			{
				return string.Concat("byte[", ((byte[])value).Length, "]");
			}
			if (value is object[])
			{
				return string.Concat("{", string.Join(", ", ((object[])value).Select(KNmIcateWCF.Describe)), "}");
			}
			return value is string ? string.Concat("\"", value, "\"") : (value ?? "null").ToString();
		}

		/// <summary>
		/// Prints and keeps the call, and refuses it when the session has not logged in.
		/// </summary>
		private void Receive(string operation, object input)
		{
			string line = string.Concat(operation, " ", KNmIcateWCF.Describe(input));
			Console.WriteLine(line);
			lock (KNmIcateWCF.Calls)
			{
				KNmIcateWCF.Calls.Add(line);
			}
			if (!this.logged && operation != "ProgramLogin")
			{
				throw new FaultException("La sesión no ha ingresado al programa");
			}
		}

		private static List<byte[]> Provider(string name)
		{
			lock (KNmIcateWCF.Providers)
			{
				List<byte[]> records;
				if (!KNmIcateWCF.Providers.TryGetValue(name, out records))
				{
					throw new FaultException(string.Concat("Proveedor no encontrado: ", name));
				}
				return records.ToList();
			}
		}

		/// <summary>
		/// Receives a call on a provider that the server holds and answers with its input described.
		/// </summary>
		private object Echo(string operation, object[] input)
		{
			this.Receive(operation, input);
			KNmIcateWCF.Provider((string)input[0]);
			return KNmIcateWCF.Describe(input);
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			this.Receive("AS_ApplyUpdates", new object[] { ProviderName, Delta, MaxErrors, OwnerData });
			lock (KNmIcateWCF.Providers)
			{
				if (!KNmIcateWCF.Providers.ContainsKey(ProviderName))
				{
					KNmIcateWCF.Providers[ProviderName] = new List<byte[]>();
				}
				KNmIcateWCF.Providers[ProviderName].Add((byte[])Delta);
			}
			ErrorCount = 0;
			return null;
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			this.Receive("AS_GetRecords", new object[] { ProviderName, Count, Options, CommandText, Params, OwnerData });
			List<byte[]> records = KNmIcateWCF.Provider(ProviderName).Take(Count > 0 ? Count : int.MaxValue).ToList();
			RecsOut = records.Count;
			return records.SelectMany(record => record).ToArray();
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			return this.Echo("AS_DataRequest", new object[] { ProviderName, Data });
		}

		public object AS_GetProviderNames()
		{
			this.Receive("AS_GetProviderNames", null);
			lock (KNmIcateWCF.Providers)
			{
				return string.Join(";", KNmIcateWCF.Providers.Keys);
			}
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			return this.Echo("AS_GetParams", new object[] { ProviderName, OwnerData });
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			return this.Echo("AS_RowRequest", new object[] { ProviderName, Row, RequestType, OwnerData });
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			this.Receive("AS_Execute", new object[] { ProviderName, CommandText, Params, OwnerData });
			KNmIcateWCF.Provider(ProviderName);
			OwnerData = CommandText;
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			this.Receive("ProgramLogin", pDataIN);
			pDataOUT = new object[0];
			if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
			{
				pStError = "Usuario o clave vacíos";
				return 1;
			}
			pDataOUT = new object[] { pDataIN[0] };
			pStError = "";
			this.logged = true;
			return 0;
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			this.Receive("Generic", pDataIN);
			pDataOUT = pDataIN;
			return pDataIN.Length;
		}

		public DateTime BuscarFechaServidor()
		{
			this.Receive("BuscarFechaServidor", null);
			return DateTime.Now;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			this.Receive("ActualizarSalidas", pStCodProg);
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			this.Receive("BuscarPathProgramaArreglo", new object[] { pArrPrograma, pStParams, pStTipUsua, pStCodUsua });
			pDataOUT = pArrPrograma.Select(programa => (object)string.Concat("/", pStTipUsua, "/", pStCodUsua, "/", programa, "?", pStParams)).ToArray();
		}

		public int GenerarRMT(object[] pDataIN)
		{
			this.Receive("GenerarRMT", pDataIN);
			return pDataIN.Length;
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			this.Receive("AsignaEmpresa", pDataIN);
			this.company = (string)pDataIN[0];
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			this.Receive("EjecutarSQL", pDataIN);
			pDataOUT = new object[0];
			if (string.IsNullOrEmpty(pDataIN[0] as string))
			{
				pStError = "La sentencia está vacía";
				return 1;
			}
			pDataOUT = new object[] { pDataIN[0], this.company };
			pStError = "";
			return 0;
		}
	}
}
