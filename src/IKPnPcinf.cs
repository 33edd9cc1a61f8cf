/*
 * Declares the COM-visible contract that KPnPcinf exposes to COM callers, who pass arrays as
 * object and get results back through out parameters and return codes. The implementing class
 * forwards every member except Set_Appserver to the service operation of the same name.
 */
using System;
using System.Runtime.InteropServices;

namespace KPnPcinfBD
{
    [ComVisible(true), GuidAttribute("02C8D884-B550-43BA-B213-8F068114A8CA")]
    public interface IKPnPcinf
    {
        void Set_Appserver(string host, string port);
        /// <summary>
        /// p_data_in must be an object array. The method returns 0, with the error text in
        /// p_txtError, on communication failures.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        /// <summary>
        /// Unlike the other array-taking members, a DBNull pDataIN is accepted here and sent as a
        /// one-element array holding an empty string.
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
        int Progreso(object pDataIn, out object pDataOut, out string pStError);

    }
}
