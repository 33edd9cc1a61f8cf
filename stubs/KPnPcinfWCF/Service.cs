// Part of the stand-in back end: the session's service object. Every answer is computed from what
// the call got; it runs no SQL.
using System;
using System.Collections.Generic;
using System.Linq;
using KPnPcinfBD.ServiceReference;

namespace KPnPcinfWCF
{
    /// <summary>
    /// Keeps per-session state in two maps keyed by provider name. AS_ApplyUpdates appends the
    /// delta's items, or the delta itself if it isn't an array. AS_GetRecords returns up to Count
    /// of them, or all when Count is negative, and AS_GetProviderNames lists providers that have
    /// any. AS_Execute stores Params for AS_GetParams, which throws for a provider never given any.
    /// Other calls echo their input or return fixed values.
    /// </summary>
    class Service : IKPnPcinfWCF
    {
        readonly Dictionary<string, List<object>> records = new Dictionary<string, List<object>>();
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        List<object> Records(string ProviderName)
        {
            if (!records.TryGetValue(ProviderName, out List<object> found))
                records[ProviderName] = found = new List<object>();
            return found;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Records(ProviderName).AddRange(Delta as object[] ?? new[] { Delta });
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] found = Records(ProviderName).Take(Count < 0 ? int.MaxValue : Count).ToArray();
            RecsOut = found.Length;
            return found;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", records.Where(r => r.Value.Count > 0).Select(r => r.Key));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            if (!parameters.ContainsKey(ProviderName))
                throw new InvalidOperationException("El proveedor " + ProviderName + " no tiene parámetros");
            return parameters[ProviderName];
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            parameters[ProviderName] = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            pStError = null;
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Usuario no informado";
                return 1;
            }
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)("/" + pStTipUsua + "/" + pStCodUsua + "/" + p + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = null;
                pStError = "Sentencia SQL vacía";
                return 1;
            }
            return Procesar(pDataIN, out pDataOUT, out pStError);
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            pDataOut = pDataIn;
            pStError = null;
            return 0;
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Procesar(pDataIn, out pDataOut, out pStError);
        }
    }
}
