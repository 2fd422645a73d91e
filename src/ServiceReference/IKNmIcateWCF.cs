using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KNmIcateBD.ServiceReference
{
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContract(ConfigurationName="ServiceReference.IKNmIcateWCF", Namespace="http://kactus", SessionMode=SessionMode.Required)]
	public interface IKNmIcateWCF
	{
		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action="http://kactus/IKNmIcateWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmIcateWCF/AS_ApplyUpdatesResponse")]
		object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action="http://kactus/IKNmIcateWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmIcateWCF/AS_GetRecordsResponse")]
		object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

		[OperationContract(Action="http://kactus/IKNmIcateWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmIcateWCF/AS_DataRequestResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_DataRequest(string ProviderName, object[] Data);

		[OperationContract(Action="http://kactus/IKNmIcateWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmIcateWCF/AS_GetProviderNamesResponse")]
		object AS_GetProviderNames();

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action="http://kactus/IKNmIcateWCF/AS_GetParams", ReplyAction="http://kactus/IKNmIcateWCF/AS_GetParamsResponse")]
		object AS_GetParams(string ProviderName, ref object OwnerData);

		[OperationContract(Action="http://kactus/IKNmIcateWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmIcateWCF/AS_RowRequestResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

		[OperationContract(Action="http://kactus/IKNmIcateWCF/AS_Execute", ReplyAction="http://kactus/IKNmIcateWCF/AS_ExecuteResponse")]
		[ServiceKnownType(typeof(object[]))]
		void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action="http://kactus/IKNmIcateWCF/ProgramLogin", ReplyAction="http://kactus/IKNmIcateWCF/ProgramLoginResponse")]
		int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action="http://kactus/IKNmIcateWCF/Generic", ReplyAction="http://kactus/IKNmIcateWCF/GenericResponse")]
		int Generic(object[] pDataIN, out object[] pDataOUT);

		[OperationContract(Action="http://kactus/IKNmIcateWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmIcateWCF/BuscarFechaServidorResponse")]
		DateTime BuscarFechaServidor();

		[OperationContract(Action="http://kactus/IKNmIcateWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmIcateWCF/ActualizarSalidasResponse")]
		void ActualizarSalidas(string pStCodProg);

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action="http://kactus/IKNmIcateWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmIcateWCF/BuscarPathProgramaArregloResponse")]
		void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

		[OperationContract(Action="http://kactus/IKNmIcateWCF/GenerarRMT", ReplyAction="http://kactus/IKNmIcateWCF/GenerarRMTResponse")]
		[ServiceKnownType(typeof(object[]))]
		int GenerarRMT(object[] pDataIN);

		[OperationContract(Action="http://kactus/IKNmIcateWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmIcateWCF/AsignaEmpresaResponse")]
		[ServiceKnownType(typeof(object[]))]
		void AsignaEmpresa(object[] pDataIN);

		[OperationContract(Action="http://kactus/IKNmIcateWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmIcateWCF/EjecutarSQLResponse")]
		[ServiceKnownType(typeof(object[]))]
		int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
	}
}
