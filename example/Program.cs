// Plays the COM client: creates KNmIcate and uses it only through IKNmIcate and Midas.IAppServer.
// Arguments: host port user password.
using System;
using System.Runtime.InteropServices;
using System.Text;
using KNmIcateBD;
using Midas;

namespace Example
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			// Both interface variables below refer to this one object, so the host, port and login
			// set through client are also in effect for the calls made through appServer.
			KNmIcate knmicate = new KNmIcate();
			IKNmIcate client = knmicate;
			IAppServer appServer = knmicate;
			// These locals are captured by the lambdas and reused as out and ref targets by one
			// call after another, so each call may overwrite what an earlier one left; owner in
			// particular is passed by ref throughout and printed again after AS_Execute.
			object data = null;
			string error = null;
			int count = 0;
			object owner = "cliente";
			object parameters = DBNull.Value;
			// Host and port must be set before any other call; the args indexes need at least four
			// arguments, or IndexOutOfRangeException ends Main before any Show runs.
			client.Set_Appserver(args[0], args[1]);
			// The array initializer is evaluated left to right, so data and error are read only
			// after ProgramLogin has filled them; the printed line is the return code followed by
			// both.
			Program.Show("ProgramLogin", () => new object[] { client.ProgramLogin(new object[] { args[2], args[3] }, out data, out error), data, error });
			Program.Show("BuscarFechaServidor", () => client.BuscarFechaServidor());
			Program.Show("AsignaEmpresa", () => { client.AsignaEmpresa(new object[] { "EMPRESA01" }); return "hecho"; });
			Program.Show("EjecutarSQL", () => new object[] { client.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error), data, error });
			Program.Show("Generic", () => new object[] { client.Generic(new object[] { "uno", 2 }, out data), data });
			Program.Show("BuscarPathProgramaArreglo", () => { client.BuscarPathProgramaArreglo(new object[] { "NOMINA" }, "p=1", "ADM", args[2], out data); return data; });
			Program.Show("GenerarRMT", () => client.GenerarRMT(new object[] { "a", "b", "c" }));
			Program.Show("ActualizarSalidas", () => { client.ActualizarSalidas("NOMINA"); return "hecho"; });
			Program.Show("AS_ApplyUpdates", () => new object[] { appServer.AS_ApplyUpdates("Empleados", Encoding.UTF8.GetBytes("fila 1;"), 0, out count, ref owner), count });
			Program.Show("AS_GetRecords", () => new object[] { appServer.AS_GetRecords("Empleados", -1, out count, 0, null, ref parameters, ref owner), count });
			Program.Show("AS_GetProviderNames", () => appServer.AS_GetProviderNames());
			Program.Show("AS_GetParams", () => appServer.AS_GetParams("Empleados", ref owner));
			Program.Show("AS_DataRequest", () => appServer.AS_DataRequest("Empleados", DBNull.Value));
			Program.Show("AS_RowRequest", () => appServer.AS_RowRequest("Empleados", "fila 1", 1, ref owner));
			Program.Show("AS_Execute", () => { appServer.AS_Execute("Empleados", "DELETE", ref parameters, ref owner); return owner; });
			// Runs after the last Show; the tests expect any call made after Dispose to fail with
			// COMException.
			knmicate.Dispose();
		}

		/// <summary>
		/// Prints the result of one call on a line, or the message of its COMException.
		/// </summary>
		private static void Show(string name, Func<object> call)
		{
			// Only COMException is caught, so any other exception leaves Show and ends Main,
			// skipping the remaining calls and the Dispose.
			try
			{
				Console.WriteLine(string.Concat(name, ": ", Program.Text(call())));
			}
			catch (COMException exception)
			{
				Console.WriteLine(string.Concat(name, ": COMException ", exception.Message));
			}
		}

		/// <summary>
		/// Renders a result as one line: byte[] is decoded as UTF-8, object[] becomes {a, b} with
		/// each element rendered by this same method so nested arrays nest their braces, and
		/// anything else goes through Convert.ToString, which gives an empty string for null; for
		/// example {0, {"ana"}, ""} prints as {0, {ana}, }.
		/// </summary>
		private static string Text(object value)
		{
			if (value is byte[])
			{
				return Encoding.UTF8.GetString((byte[])value);
			}
			if (value is object[])
			{
				return string.Concat("{", string.Join(", ", Array.ConvertAll((object[])value, Program.Text)), "}");
			}
			return Convert.ToString(value);
		}
	}
}
