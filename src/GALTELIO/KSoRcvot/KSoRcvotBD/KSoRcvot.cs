/*
 * Exposes a COM object that passes calls from COM clients on to a session-based WCF service.
 * Set_Appserver builds the channel from a server and port and keeps both. ProgramLogin keeps its
 * input, so InicializaServer can rebuild the channel and log in again after a communication
 * failure. The forwarding methods turn COM-style arguments (DBNull, plain object) into the
 * object[] shapes the contract expects, and report service errors as COMException; some of them
 * reconnect and retry once. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KSoRcvotBD.ServiceReference;

namespace KSoRcvotBD
{
    /// <summary>
    /// COM-visible contract for the operations beyond the AS_ provider calls; its fixed Guid must
    /// stay stable for clients already registered against it.
    /// </summary>
    [ComVisible(true)]
    [Guid("BB4C7DC8-1C79-4A34-AB45-29C1A267F0EE")]
    public interface IAppServerBridge
    {
        /// <summary>
        /// Must run before any forwarding member, because it creates the channel that all of them
        /// call through.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStPuerto);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(Object pDataIN, out Object pDataOUT);

        System.DateTime BuscarFechaServidor();

        void ActualizarSalidas(String pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);

        Int32 GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        Int32 EjecutarSQL(object pDataIN, out Object pDataOUT, out String pStError);
    }

    /// <summary>
    /// AutoDual exposes all of the class's public methods, the AS_ ones included, through a dual
    /// interface; the ProgId and Guid are the names COM clients use to create it.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KSoRcvotBD.KSoRcvot")]
    [Guid("AC0D3C7E-701E-41A9-BFBF-159E0B3D7E5E")]
    public class KSoRcvot : IAppServerBridge, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// WCF channel proxy created by Set_Appserver and replaced by InicializaServer; it stays
        /// null until Set_Appserver runs.
        /// </summary>
        IKSoRcvotWCF com;

        /// <summary>
        /// Input of the last login, kept so InicializaServer can replay it on a new channel;
        /// g_data_out and g_Txterror only receive that replay's outputs.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, reused when the channel is rebuilt.
        /// </summary>
        string g_servidor;
        string g_puerto;

        /// <summary>
        /// Spanish notice that the inactivity time was exceeded and the user must log in again;
        /// appended to the exception type name on timeouts and on some communication failures.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Sends a delta to the service; a null result is mapped to DBNull.Value, so the COM caller
        /// receives DBNull instead of null.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out   ErrorCount, ref OwnerData);
                if (result == null)
                    return System.DBNull.Value;
                else
                    return result;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so it must be caught first;
                // otherwise a fault raised by the service would be treated as a lost connection
                // and retried.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Rebuild the channel, replay the login, then retry once; an exception from this
                // retry escapes unwrapped, because the clauses below only guard the try block.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out   ErrorCount, ref OwnerData);
                if (result == null)
                    return System.DBNull.Value;
                else
                    return result;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                // The timeout still reconnects first, so the next call gets a fresh channel. The
                // type name and notice are joined with no separator, e.g.
                // "System.TimeoutException" followed directly by the text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command is sent as an empty string.
            if(CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull parameter becomes an empty string, so the step below wraps it as the
            // one-element array {""}.
            if (Params is System.DBNull)
            {
                Params = "";
            }

            // The contract takes object[]: an array is passed as is and any other value is
            // wrapped, e.g. Params = 5 gives NParams = {5}.
            object[] NParams;
            if (Params is object[] && !(Params is System.DBNull))
            {
                NParams = (object[])Params;
            }
            else
            {
                NParams = new object[1];
                NParams[0] = Params;
            }
            try
            {

                Object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref NParams, ref OwnerData);
                // Params is reset to an empty string, so whatever the service sent back through
                // NParams is not returned to the COM caller.
                Params = "";
                return obj;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Unlike the other AS_ methods, both a communication failure and a timeout lead to
                // a reconnect and one retry here.
                InicializaServer();
                Object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref NParams, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                Object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref NParams, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] NData;
            // A non-DBNull Data must already be an object[]; the cast lies outside the try, so any
            // other type raises InvalidCastException to the caller unconverted. DBNull is sent as
            // {""}.
            if (!(Data is System.DBNull))
            {
                NData = (object[])Data;
            }
            else
            {
                NData = new object[1];
                NData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, NData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Reconnect and retry once; timeouts, below, are reported without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, NData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Same single reconnect-and-retry as AS_DataRequest.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No retry for Execute: a lost connection is reported with its own message rather
                // than the inactivity notice.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Stores the input before calling, so InicializaServer can replay this login later.
        /// Communication failures and timeouts don't throw: they return 0, with p_data_out set to a
        /// boxed 0 and the error text in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here, which the last catch reports
                // as a COMException carrying only its message.
                object[] NData = (object[])p_data_in;
                object[] ObjResult;
                int Result = com.ProgramLogin(NData, out ObjResult, out p_txtError);
                p_data_out = ObjResult;
                return Result;
            }
            catch (FaultException ex)
            {

                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] NData;
            // DBNull input is sent as {""}; any other input must already be an object[], and this
            // cast lies outside the try.
            if (pDataIN is System.DBNull)
            {
                NData = new object[1];
                NData[0] = "";
            }
            else
            {
                NData = (object[])pDataIN;
            }

            try
            {
                object[] ObjResult;

                int Result = com.Generic(NData, out ObjResult);

                pDataOUT = ObjResult;

                return Result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic does not reconnect: a lost channel and a timeout both report the
                // inactivity notice.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The methods from here on put two spaces between the type name and the text,
                // unlike the AS_ methods.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // This cast is inside the try, so a non-array argument comes back as a
                // COMException through the last catch.
                object[] NPArrPrograma = (object[])pArrPrograma;
                object[] ObjResult;

                com.BuscarPathProgramaArreglo(NPArrPrograma, pStParams, pStTipUsua, pStCodUsua, out ObjResult);
                pDataOUT = ObjResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public Int32 GenerarRMT(object pDataIN)
        {
            try
            {
                // The service's integer result is returned unchanged; as in the calls near it,
                // failures are not retried.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {

                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {

                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public Int32 EjecutarSQL(object pDataIN, out Object pDataOUT, out String pStError)
        {
            try
            {
                object[] NData = (object[])pDataIN;
                // The service's status code is returned; its output array and error text go back
                // through the out parameters.
                Int32 Result = com.EjecutarSQL(NData, out object[] ObjResult, out pStError);
                pDataOUT = ObjResult;
                return Result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Reconnect, then repeat the same cast and call once; a second failure escapes
                // unwrapped.
                InicializaServer();
                object[] NData = (object[])pDataIN;
                Int32 Result = com.EjecutarSQL(NData, out object[] ObjResult, out pStError);
                pDataOUT = ObjResult;
                return Result;
            }
            catch (TimeoutException ex)
            {
                // A timeout reconnects first, so the next call uses a fresh logged-in channel, but
                // this call still fails with the inactivity notice.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Public parameterless constructor needed for COM activation; the object has no channel
        /// until Set_Appserver is called.
        /// </summary>
        public KSoRcvot()
        {

        }
        /// <summary>
        /// Rebuilds the channel from the saved server and port, then replays the saved login. The
        /// contract requires a session, so a new channel starts a new server session that needs the
        /// login again. Only a login result of 1 throws. A replayed login that cannot connect
        /// returns 0 and does not throw here.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            // The channel is taken from the wrapper built for this server and port and replaces
            // any earlier one.
            com = new KactusDiscovery.ServiceWrapper<IKSoRcvotWCF>(pStServidor, pStPuerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // Close on a faulted WCF channel throws, so a faulted channel is aborted instead;
            // nothing is done if Set_Appserver never ran.
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
