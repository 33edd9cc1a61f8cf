/*
 * Adapts a session-based WCF client channel for COM callers: each public method turns COM-style
 * object arguments into the arrays the service contract expects, calls the channel held in com,
 * and turns service exceptions into COMException. Set_Appserver must run first to create the
 * channel. ProgramLogin should run before any call that can reconnect, because InicializaServer
 * rebuilds the channel from the stored host and port and replays the stored login input. Some
 * methods retry once after such a reconnect, others report failures as a COMException with a
 * session-timeout text, and ProgramLogin and Procesar return 0 with the error text. Dispose closes
 * or aborts the current channel.
 */
using System;
using System.Runtime.InteropServices;
using ValreviaDiscovery;
using KPnPcinfBD.ServiceReference;
using System.ServiceModel;
using Midas;

namespace KPnPcinfBD
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), GuidAttribute("6A789856-E530-4BEF-8B70-300719A41E7A"), ProgId("KPnPcinfBD.KPnPcinf")]
    public class KPnPcinf : IKPnPcinf, IAppServer, IDisposable
    {
        /// <summary>
        /// Spanish text saying the inactivity time was exceeded and asking the user to log in
        /// again; it is appended after the exception type name in many of the COMException texts
        /// for communication failures and timeouts.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// The current service channel; every Set_Appserver call aborts it and puts a new one here,
        /// so the old reference no longer works after a reconnect.
        /// </summary>
        private IKPnPcinfWCF com;
        /// <summary>
        /// g_data_in keeps the input of the last ProgramLogin call so InicializaServer can log in
        /// again with it; g_data_out only receives the output of that replayed login.
        /// </summary>
        object g_data_in, g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// The host and port from the last Set_Appserver call, reused when reconnecting.
        /// </summary>
        string g_host;
        string g_port;

        public KPnPcinf()
        {
        }

        /// <summary>
        /// Reconnects after a channel failure by rebuilding the channel with the stored endpoint
        /// and then repeating the login with the stored input, since the contract requires a
        /// session and a new channel does not carry the old one.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver aborts the old channel and replaces com with a new one.
            this.Set_Appserver(g_host, g_port);
            // Only a result of 1 throws here; 0, which ProgramLogin also returns on communication
            // failures and timeouts, lets the caller go on with its retry. If ProgramLogin never
            // ran, g_data_in is null and null is what gets replayed.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region IAppServer Members

        /// <summary>
        /// Must be called before any other method. It stores the host and port so a later
        /// reconnect uses the same endpoint, and aborts the channel that it replaces.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // The old channel is aborted rather than closed, so a faulted channel cannot make the
            // reconnect throw.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKPnPcinfWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        #endregion

        public void Dispose()
        {
            if (com != null)
            {
                // Closing a faulted channel throws, so it is aborted instead; otherwise Close ends
                // the session in an orderly way.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        #region Inicio de Midas

        /// <summary>
        /// Retries once, after InicializaServer, on both communication failures and timeouts. A
        /// null result is handed back as DBNull.Value so the COM caller gets a database null rather
        /// than an empty reference.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch has to come first;
            // otherwise a fault reported by the service would trigger a reconnect and a second
            // call instead of a COMException.
            try
            {
                object data = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null)
                    return DBNull.Value;
                else
                    return data;
            }
            catch (FaultException err1)
            {
                throw new COMException(err1.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch block, so an exception from InicializaServer or
                // from the second call leaves the method as it is, without conversion to
                // COMException.
                InicializaServer();
                object data = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null)
                    return DBNull.Value;
                else
                    return data;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object data = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null)
                    return DBNull.Value;
                else
                    return data;
            }
            catch (Exception f)
            {
                // The full type name is prepended to the message with no separator between them.
                throw new COMException(f.GetType().FullName + f.Message);
            }
        }

        /// <summary>
        /// Normalises the COM arguments before calling: a null CommandText becomes an empty string,
        /// and Params always reaches the service as an object array.
        /// </summary>
        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // DBNull is replaced by an empty string, which the next step wraps, so a DBNull Params
            // is sent as { "" }.
            if (Params is DBNull)
                Params = "";

            object[] auxParams;

            // An array is passed through unchanged; any other value is wrapped in a one-element
            // array, so Params = 5 is sent as { 5 }.
            if (Params is object[] && !(Params is DBNull))
                auxParams = (object[])Params;
            else
            {
                auxParams = new object[1];
                auxParams[0] = Params;
            }
            try
            {
                object data = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref auxParams, ref OwnerData);
                // On success the ref Params handed back to the COM caller is an empty string;
                // whatever the service wrote into auxParams is not returned.
                Params = "";
                return data;
            }
            catch (FaultException err1)
            {
                throw new COMException(err1.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object data = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref auxParams, ref OwnerData);
                Params = "";
                return data;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object data = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref auxParams, ref OwnerData);
                Params = "";
                return data;
            }
            catch (Exception f)
            {
                throw new COMException(f.GetType().FullName + f.Message);
            }
        }
        /// <summary>
        /// A DBNull Data is sent as a one-element array holding an empty string; any other value is
        /// cast to object[] before the try, so a non-array value throws InvalidCastException
        /// without conversion to COMException. Retries once on communication failure only, while a
        /// timeout becomes a COMException with the session-timeout text.
        /// </summary>
        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            object[] auxData;
            if (!(Data is DBNull))
                auxData = (object[])Data;
            else
            {
                auxData = new object[1];
                auxData[0] = "";
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, auxData);
            }
            catch (FaultException err1)
            {
                throw new COMException(err1.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, auxData);
            }
            catch (TimeoutException err3)
            {
                throw new COMException(err3.GetType().FullName + Message);
            }
            catch (Exception f)
            {
                throw new COMException(f.GetType().FullName + f.Message);
            }
        }

        /// <summary>
        /// Same error handling as AS_DataRequest: reconnect and one retry on communication failure,
        /// COMException with the session-timeout text on timeout.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException err1)
            {
                throw new COMException(err1.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException err3)
            {
                throw new COMException(err3.GetType().FullName + Message);
            }
            catch (Exception f)
            {
                throw new COMException(f.GetType().FullName + f.Message);
            }
        }

        /// <summary>
        /// OwnerData goes to the service by reference, so a value the service sends back reaches
        /// the COM caller. Error handling matches AS_GetProviderNames.
        /// </summary>
        public Object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException err1)
            {
                throw new COMException(err1.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException err3)
            {
                throw new COMException(err3.GetType().FullName + Message);
            }
            catch (Exception f)
            {
                throw new COMException(f.GetType().FullName + f.Message);
            }
        }

        /// <summary>
        /// Row is sent as given, with no array conversion; error handling matches AS_GetParams.
        /// </summary>
        public Object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException err1)
            {
                throw new COMException(err1.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException err3)
            {
                throw new COMException(err3.GetType().FullName + Message);
            }
            catch (Exception f)
            {
                throw new COMException(f.GetType().FullName + f.Message);
            }
        }

        /// <summary>
        /// Never reconnects: a communication failure becomes a COMException with that exception's
        /// own message, and a timeout one with the session-timeout text. Params and OwnerData pass
        /// by reference straight to the service.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException err1)
            {
                throw new COMException(err1.Message);
            }
            catch (CommunicationException err2)
            {
                throw new COMException(err2.Message);
            }
            catch (TimeoutException err3)
            {
                throw new COMException(err3.GetType().FullName + Message);
            }
            catch (Exception f)
            {
                throw new COMException(f.GetType().FullName + f.Message);
            }
        }

        #endregion

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so InicializaServer replays this input even when this
                // login fails.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here, which the last catch turns
                // into a COMException.
                object[] p_data_in2 = (object[])p_data_in;
                object[] p_data_out2;
                int respuesta = com.ProgramLogin(p_data_in2, out p_data_out2, out p_txtError);

                p_data_out = p_data_out2;

                return respuesta;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // On this path p_data_out holds the integer 0, not an array, and the error text is
                // the exception message.
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }
            catch (TimeoutException exception)
            {
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.Message);
            }
        }

        /// <summary>
        /// As in AS_DataRequest, a DBNull input is sent as { "" }; the cast of any other value runs
        /// before the try, so a non-array input is not converted to COMException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data;
            if (pDataIN is DBNull)
            {
                data = new object[1];
                data[0] = "";
            }
            else
                data = (object[])pDataIN;
            // No retry: communication failures and timeouts both become a COMException with the
            // type name followed directly by the session-timeout text.
            try
            {
                object[] auxDataOUT;
                int respuesta = com.Generic(data, out auxDataOUT);
                pDataOUT = auxDataOUT;
                return respuesta;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            { throw new COMException(exception.GetType().FullName + Message); }
            catch (TimeoutException exception)
            { throw new COMException(exception.GetType().FullName + Message); }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Returns the service's date and time unchanged. This method and the ones after it up to
        /// AsignaEmpresa do not reconnect, and their COMException texts put two spaces between the
        /// type name and the message.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// The cast of pArrPrograma sits inside the try, so a non-array value ends in a
        /// COMException whose text starts with System.InvalidCastException; GenerarRMT and
        /// AsignaEmpresa handle their input the same way.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] auxArrPrograma = (object[])pArrPrograma;
                object[] auxPDataOUT;
                com.BuscarPathProgramaArreglo(auxArrPrograma, pStParams, pStTipUsua, pStCodUsua, out auxPDataOUT);
                pDataOUT = auxPDataOUT;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// The service's int result is returned to the COM caller unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] auxDatain = (object[])pDataIN;
                return com.GenerarRMT(auxDatain);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] auxDataIN = (object[])pDataIN;
                com.AsignaEmpresa(auxDataIN);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Retries once after InicializaServer on communication failures and timeouts, repeating
        /// the cast and the call on the new channel; the status and pStError come straight from the
        /// service.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] data = (object[])pDataIN;
                object[] auxData;

                int status = com.EjecutarSQL(data, out auxData, out pStError);
                pDataOUT = auxData;
                return status;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] data = (object[])pDataIN;
                object[] auxData;

                int status = com.EjecutarSQL(data, out auxData, out pStError);
                pDataOUT = auxData;
                return status;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] data = (object[])pDataIN;
                object[] auxData;

                int status = com.EjecutarSQL(data, out auxData, out pStError);
                pDataOUT = auxData;
                return status;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// No retry: like ProgramLogin it returns 0 on communication failures and timeouts, with
        /// pDataOut set to the integer 0 and pStError holding the exception message.
        /// </summary>
        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] auxDatain = (object[])pDataIn;
                object[] auxDataOut;
                int nError = com.Procesar(auxDatain, out auxDataOut, out pStError);
                pDataOut = auxDataOut;

                return nError;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                pDataOut = 0;
                pStError = exception.Message;
                return 0;
            }
            catch (TimeoutException exception)
            {
                pDataOut = 0;
                pStError = exception.Message;
                return 0;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Same reconnect-and-retry handling as EjecutarSQL, on both communication failures and
        /// timeouts.
        /// </summary>
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] data = (object[])pDataIn;
                object[] auxData;
                int status = com.Progreso(data, out auxData, out pStError);
                pDataOut = auxData;
                return status;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] data = (object[])pDataIn;
                object[] auxData;
                int status = com.Progreso(data, out auxData, out pStError);
                pDataOut = auxData;
                return status;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] data = (object[])pDataIn;
                object[] auxData;
                int status = com.Progreso(data, out auxData, out pStError);
                pDataOut = auxData;
                return status;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }
    }
}
