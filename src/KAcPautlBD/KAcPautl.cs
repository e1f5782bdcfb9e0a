/*
 * Exposes a COM-visible object that forwards each interface call to a WCF channel of IKAcPautlWCF.
 * Set_Appserver creates that channel, so it must run first, and ProgramLogin normally comes next.
 * COM variants (object) are cast or wrapped into object[] before each call, and array outputs are
 * handed back as object. Most methods share one error pattern. A service fault becomes a
 * COMException with its message. A communication failure calls InicializaServer, which rebuilds
 * the channel from the saved host and port, replays the last ProgramLogin input, then repeats the
 * call once. Timeouts and other errors become a COMException prefixed with the exception type
 * name.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;
using KAcPautlBD.ServiceReference;

namespace KAcPautlBD
{
    [ComVisible(true)]
    [Guid("7EC33D1B-2BBE-4803-8999-9336DC4EF95D")]
    public interface IKAcPautl
    {
        void Set_Appserver(string host, string port);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual generates a class interface over all public members, including the Midas.IAppServer
    /// ones, and the ProgId lets late-bound clients create the object by name.
    /// </summary>
    [ComVisible(true),
    ClassInterface(ClassInterfaceType.AutoDual),
    Guid("FD254C83-5165-40DE-A686-DB209AA968F8"),
    ProgId("KAcPautlBD.KAcPautl")]
    public class KAcPautl : IKAcPautl, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel built by Set_Appserver and replaced on each reconnect. While it is null, calls
        /// fail with a NullReferenceException that the generic catch wraps into a COMException.
        /// </summary>
        private IKAcPautlWCF com;
        /// <summary>
        /// Last raw input given to ProgramLogin, kept so InicializaServer can log in again with the
        /// same data after a reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output of the replayed login; it is stored but not read anywhere here.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text returned by the replayed login, used as the COMException message when that
        /// login returns a nonzero code.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Host and port saved by Set_Appserver so a reconnect can rebuild the channel to the same
        /// server.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// Appended directly after the exception type name on timeouts with no separator, e.g.
        /// "System.TimeoutException" followed immediately by this text.
        /// </summary>
        string Message = "Su Sesión ha expirado, por favor ingrese nuevamente";

        /// <summary>
        /// A null result from the service is returned as DBNull.Value, so COM receives a null
        /// variant instead of an empty one. ErrorCount and OwnerData come from whichever attempt
        /// succeeded.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {

            object va_datos;

            try
            {
                va_datos = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (va_datos == null) return DBNull.Value; else return va_datos;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // before the next one; otherwise a server-side fault would trigger a reconnect and
                // a second call instead of reaching the caller.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Reconnects, logs in again and repeats the call once. An exception thrown by this
                // retry is not caught by the handlers below and reaches the caller unwrapped. A
                // failed relogin throws a COMException carrying the server's error text.
                InicializaServer();
                va_datos = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (va_datos == null) return DBNull.Value; else return va_datos;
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
        /// Normalises COM input before forwarding. A null CommandText becomes an empty string.
        /// Params always reaches the service as an object[]: DBNull becomes {""}, a single value 5
        /// becomes {5}, null becomes {null}, and an existing array passes through unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] lBA_Params;
            object lOB_Datos;

            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";

            if (Params is object[] && !(Params is DBNull)) lBA_Params = (object[])Params;
            else // agregar un dato aunque sea vacio, si no, se cae...
            {
                lBA_Params = new object[1];
                lBA_Params[0] = Params;
            }

            try
            {
                lOB_Datos = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lBA_Params, ref OwnerData);
                // The caller's Params is reset to an empty string, so any array the service writes
                // back through its ref parameter is not returned to COM.
                Params = "";
                return lOB_Datos;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                lOB_Datos = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lBA_Params, ref OwnerData);
                Params = "";
                return lOB_Datos;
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
        /// DBNull data is sent as the one-element array {""}. Any other value must already be an
        /// object[]. That cast sits before the try, so a mismatch raises InvalidCastException
        /// without COMException wrapping.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] lBA_Params;

            if (Data is DBNull)
            {
                lBA_Params = new object[1];
                lBA_Params[0] = "";
            }
            else lBA_Params = (object[])Data;

            try
            {
                return com.AS_DataRequest(ProviderName, lBA_Params);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, lBA_Params);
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
        /// Takes no arguments, so a reconnect simply repeats the same call.
        /// </summary>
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

        /// <summary>
        /// OwnerData is passed by reference so the service's updated value reaches the COM caller,
        /// both on the first attempt and on the retry.
        /// </summary>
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

        /// <summary>
        /// Row is forwarded untouched as a variant; only OwnerData comes back by reference.
        /// </summary>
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

        /// <summary>
        /// Params and OwnerData are both by reference, so whatever the service writes into them
        /// after a successful attempt is visible to the COM caller.
        /// </summary>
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
                InicializaServer();
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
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
        /// Saves the raw input before casting, so InicializaServer can replay it even if this login
        /// fails. The return code is the service's own; InicializaServer treats any nonzero value
        /// as a failed login, and p_txtError carries the service's text. Unlike the other calls
        /// this one never reconnects, and every error becomes a COMException with only the
        /// exception message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            object[] pDataIN, pDataOUT;

            try
            {
                g_data_in = p_data_in;
                pDataIN = (object[])p_data_in;
                int ret = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)

            {
                if (((IClientChannel)com).State != CommunicationState.Opened)
                {
                    throw new COMException(ex.Message);
                }
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {

                throw new COMException(ex.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }



        /// <summary>
        /// Records host and port for later reconnects and opens a new channel through
        /// ServiceWrapper. InicializaServer calls it again to replace a broken channel.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            com = new ServiceWrapper<IKAcPautlWCF>(host, port).Channel;

        }

        /// <summary>
        /// DBNull input is sent as {""}; anything else must already be an object[]. The service's
        /// return code and output array are passed back unchanged.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lBA_DataIN;
            object[] lBA_DataOUT;

            if (pDataIN is DBNull)
            {
                lBA_DataIN = new object[1];
                lBA_DataIN[0] = "";
            }
            else lBA_DataIN = (object[])pDataIN;


            int ret;
            try
            {
                ret = com.Generic(lBA_DataIN, out lBA_DataOUT);
                pDataOUT = lBA_DataOUT;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                ret = com.Generic(lBA_DataIN, out lBA_DataOUT);
                pDataOUT = lBA_DataOUT;
                return ret;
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
        /// Returns the server's date as the service reports it, retrying once after a reconnect.
        /// </summary>
        public DateTime BuscarFechaServidor()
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
                InicializaServer();
                return com.BuscarFechaServidor();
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
        /// One-way in effect: nothing is returned, so success is known only by the absence of a
        /// COMException.
        /// </summary>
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
                InicializaServer();
                com.ActualizarSalidas(pStCodProg);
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
        /// pArrPrograma must hold an object[]. pDataOUT is assigned only on a successful attempt,
        /// and every failing path throws, which satisfies the out rule.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            object[] lBA_ArrPrograma;
            object[] LBA_DataOUT;
            try
            {
                lBA_ArrPrograma = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(lBA_ArrPrograma, pStParams, pStTipUsua, pStCodUsua, out LBA_DataOUT);
                pDataOUT = LBA_DataOUT;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                lBA_ArrPrograma = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(lBA_ArrPrograma, pStParams, pStTipUsua, pStCodUsua, out LBA_DataOUT);
                pDataOUT = LBA_DataOUT;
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
        /// Returns the service's integer result unchanged; pDataIN must hold an object[].
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            object[] lBA_DataIN;
            try
            {
                lBA_DataIN = (object[])pDataIN;
                return com.GenerarRMT(lBA_DataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                lBA_DataIN = (object[])pDataIN;
                return com.GenerarRMT(lBA_DataIN);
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
        /// pDataIN must hold an object[]; after a reconnect the cast and call are repeated with the
        /// same input.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            object[] lBA_DataIN;
            try
            {
                lBA_DataIN = (object[])pDataIN;
                com.AsignaEmpresa(lBA_DataIN);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                lBA_DataIN = (object[])pDataIN;
                com.AsignaEmpresa(lBA_DataIN);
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
        /// The service fills pStError and the output array. The integer code is returned as is,
        /// leaving its interpretation to the COM caller.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] lBA_DataIN;
            object[] LBA_DataOUT;

            try
            {
                lBA_DataIN = (object[])pDataIN;
                int ret = com.EjecutarSQL(lBA_DataIN, out LBA_DataOUT, out pStError);
                pDataOUT = LBA_DataOUT;
                return ret;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                lBA_DataIN = (object[])pDataIN;
                int ret = com.EjecutarSQL(lBA_DataIN, out LBA_DataOUT, out pStError);
                pDataOUT = LBA_DataOUT;
                return ret;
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
        /// The channel must be rebuilt before the login replay, because ProgramLogin calls through
        /// com. A nonzero login code throws a COMException with the returned error text, so the
        /// caller's pending retry never runs.
        /// </summary>
        private void InicializaServer()
        {
            //Conectar al servidor
            this.Set_Appserver(g_host, g_port);

            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
            {
                throw new COMException(g_Txterror);
            }

        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members

        /// <summary>
        /// A faulted channel is aborted, because Close on a faulted WCF channel throws; any other
        /// channel is closed gracefully. The cast works because WCF channel proxies also implement
        /// IClientChannel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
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

        #endregion
    }

}
