/*
 * Sets the COM contract, under a fixed interface GUID, for login, server date, generic data,
 * program path, SQL and company calls. KNmIcate implements it by passing each call to a WCF
 * channel.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmIcateBD
{
	[Guid("4440C034-4D6A-42EC-B77A-FE22AD969422")]
	[ComVisible(true)]
	public interface IKNmIcate
	{
		void Set_Appserver(string host, string port);

		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

		int Generic(object pDataIN, out object pDataOUT);

		System.DateTime BuscarFechaServidor();

		void ActualizarSalidas(string pStCodProg);

		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

		int GenerarRMT(object pDataIN);

		void AsignaEmpresa(object pDataIN);

		int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
	}
}
