using System;
using System.ServiceModel;

namespace KPnPcinfBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://valrevia", ConfigurationName = "ServiceReference.IKPnPcinfWCF", SessionMode = SessionMode.Required)]
    public interface IKPnPcinfWCF
    {
        [OperationContract(Action = "http://valrevia/IKPnPcinfWCF/AS_ApplyUpdates", ReplyAction = "http://valrevia/IKPnPcinfWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://valrevia/IKPnPcinfWCF/AS_GetRecords", ReplyAction = "http://valrevia/IKPnPcinfWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://valrevia/IKPnPcinfWCF/AS_DataRequest", ReplyAction = "http://valrevia/IKPnPcinfWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://valrevia/IKPnPcinfWCF/AS_GetProviderNames", ReplyAction = "http://valrevia/IKPnPcinfWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://valrevia/IKPnPcinfWCF/AS_GetParams", ReplyAction = "http://valrevia/IKPnPcinfWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://valrevia/IKPnPcinfWCF/AS_RowRequest", ReplyAction = "http://valrevia/IKPnPcinfWCF/AS_RowRequestResponse")]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://valrevia/IKPnPcinfWCF/AS_Execute", ReplyAction = "http://valrevia/IKPnPcinfWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://valrevia/IKPnPcinfWCF/ProgramLogin", ReplyAction = "http://valrevia/IKPnPcinfWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://valrevia/IKPnPcinfWCF/Generic", ReplyAction = "http://valrevia/IKPnPcinfWCF/GenericResponse")]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://valrevia/IKPnPcinfWCF/BuscarFechaServidor", ReplyAction = "http://valrevia/IKPnPcinfWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://valrevia/IKPnPcinfWCF/ActualizarSalidas", ReplyAction = "http://valrevia/IKPnPcinfWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://valrevia/IKPnPcinfWCF/BuscarPathProgramaArreglo", ReplyAction = "http://valrevia/IKPnPcinfWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://valrevia/IKPnPcinfWCF/GenerarRMT", ReplyAction = "http://valrevia/IKPnPcinfWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://valrevia/IKPnPcinfWCF/AsignaEmpresa", ReplyAction = "http://valrevia/IKPnPcinfWCF/AsignaEmpresaResponse")]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://valrevia/IKPnPcinfWCF/EjecutarSQL", ReplyAction = "http://valrevia/IKPnPcinfWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://valrevia/IKPnPcinfWCF/Procesar", ReplyAction = "http://valrevia/IKPnPcinfWCF/ProcesarResponse")]
        int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError);

        [OperationContract(Action = "http://valrevia/IKPnPcinfWCF/Progreso", ReplyAction = "http://valrevia/IKPnPcinfWCF/ProgresoResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError);
    }
}
