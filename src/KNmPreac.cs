/*
 * Wraps a WCF channel to a remote service in a COM-visible class, so COM clients can call the
 * service operations with variant arguments. Set_Appserver opens the channel and must run first.
 * ProgramLogin then sends the login data, which is kept in g_data_in. Each public method forwards
 * to the channel, turns object arguments into the object[] forms the service contract needs, and
 * converts WCF failures into COMException. On a lost connection or a timeout, some methods call
 * InicializaServer, which reopens the channel to the stored host and port and replays the stored
 * login, and then they retry the call once.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
namespace KNmPreacBD
{
    /// <summary>
    /// AutoDual exposes the class's members directly to COM clients, including late-bound ones
    /// through IDispatch, under this fixed class GUID and ProgId.
    /// </summary>
    [ComVisible(true),
    ClassInterface(ClassInterfaceType.AutoDual),
    Guid("22F09496-8269-4113-8748-F4531AA4C2F5"),
    ProgId("KNmPreacBD.KNmPreac")]
    public class KNmPreac : IKNmPreac, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Live channel. It is null until Set_Appserver runs, so any call made before that fails
        /// inside the try and reaches the caller through the general catch as a COMException that
        /// names NullReferenceException.
        /// </summary>
        private ServiceReference.IRemoteAppService com = null;
        /// <summary>
        /// Fixed user-facing text about exceeded inactivity. It is appended after the exception
        /// type name when a timeout, or in several methods a lost connection, is reported instead
        /// of retried.
        /// </summary>
        private readonly String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Last input given to ProgramLogin. InicializaServer replays it to log the reopened
        /// channel in again.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// g_data_out and g_Txterror receive the output and error text of the replayed login, and
        /// InicializaServer reads them only to decide whether to throw.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint stored by Set_Appserver and reused by InicializaServer. Both fields stay null
        /// until Set_Appserver has run.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// COM activation through the ProgId needs this public parameterless constructor. No
        /// channel exists until Set_Appserver is called.
        /// </summary>
        public KNmPreac()
        {
        }
        /// <summary>
        /// Reopens the channel to the stored endpoint and logs in again with the last ProgramLogin
        /// input, so that a retried call runs on a new session that has been logged in.
        /// Set_Appserver and ProgramLogin must both have run before this is called.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // A result of 1 from the login, or the output 0 that ProgramLogin gives after a
            // connection or timeout failure, is reported to the caller as a COMException with the
            // error text, so the call is not repeated on a session that has not logged in.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            {
                throw new COMException(g_Txterror);
            }
        }
        #region IAppServer Members ##########################################################################################################
        /// <summary>
        /// The host (valueA) and port (valueB) are kept so that InicializaServer can reopen the same
        /// endpoint after the channel is lost. The previous channel, if any, is aborted once the new
        /// one is open.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            // The new wrapper is built before the old channel is aborted, so if building it
            // throws, the existing channel stays in com, although g_host and g_port already hold
            // the new values.
            KactusDiscovery.ServiceWrapper<ServiceReference.IRemoteAppService> sw = new KactusDiscovery.ServiceWrapper<ServiceReference.IRemoteAppService>(valueA, valueB);
            // Abort drops the old channel at once without a closing exchange with the service, and
            // it does not throw when that channel is already faulted, which Close would do.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = sw.Channel;
        }
        #endregion #################################################################################################################################

        /// <summary>
        /// Forwards the update to the service. On a lost connection or a timeout it reconnects once
        /// through InicializaServer and repeats the call with the same arguments.
        /// </summary>
        public object AS_ApplyUpdates(String ProviderName, Object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref Object OwnerData)
        {
            try
            {
                object RetApp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop passes as a null
                // variant (VT_NULL) rather than an empty one (VT_EMPTY).
                if (RetApp == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return RetApp;
                }
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // above the next one. If it moved below, a fault raised by the service would
                // trigger a reconnect instead of reaching the caller with its message.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // If InicializaServer throws, that COMException leaves the method and the call is
                // not repeated.
                InicializaServer();
                object RetApp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (RetApp == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return RetApp;
                }
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object RetApp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (RetApp == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return RetApp;
                }
            }
            catch (Exception e)
            {
                // Any other exception is reported as its type name followed directly by its
                // message, with no separator, for example "System.InvalidCastException" joined to
                // the text.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Turns the arguments into the forms the contract needs, a non-null command text and an
        /// object[] of parameters, and then calls the service. It reconnects and retries once on a
        /// lost connection or a timeout.
        /// </summary>
        public Object AS_GetRecords(String ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, String CommandText, ref Object Params, ref Object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull first becomes an empty string, so the next step wraps it as the one-element
            // array { "" }.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] arrParams;
            // A single value is wrapped, so Params = 5 gives arrParams = { 5 }. An object[] is
            // passed on as the same array.
            if (Params is object[])
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }
            try
            {
                object RetApp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // The caller's Params is always reset to the empty string. Whatever the service
                // returns through arrParams is never passed back.
                Params = "";
                return RetApp;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object RetApp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return RetApp;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object RetApp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return RetApp;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Sends Data to the service as an object[]. DBNull becomes the one-element array { "" },
        /// and any other value must already be an object[] for the cast to succeed. Only a lost
        /// connection is retried; a timeout is reported with Message.
        /// </summary>
        public object AS_DataRequest(String ProviderName, object Data)
        {
            object[] arrData;
            if (!(Data is DBNull))
            {
                arrData = (object[])Data;
            }
            else
            {
                arrData = new object[1];
                arrData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Like AS_GetParams and AS_RowRequest, this reconnects and retries once only on a lost
        /// connection. A timeout is reported as the type name joined directly to Message and is not
        /// retried.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference, so a value the service returns for it reaches the
        /// caller.
        /// </summary>
        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_RowRequest(String ProviderName, Object Row, Int32 RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, this one never reconnects. A lost connection is reported
        /// as a COMException that carries only the exception message.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Stores p_data_in before the call, so InicializaServer can replay it even when this call
        /// fails. The input must be an object[]; any other type makes the cast throw, and the last
        /// catch reports that as a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] arrInput = (object[])p_data_in;
                object[] arrOutput;
                int ret = com.ProgramLogin(arrInput, out arrOutput, out p_txtError);
                p_data_out = arrOutput;
                return ret;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A lost connection or a timeout is not thrown. It is returned as 0, with the
                // integer 0 in p_data_out and the exception text in p_txtError, and
                // InicializaServer checks for that int output to tell this case apart from a
                // normal return.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull input becomes the one-element array { "" }, and any other input must be an
        /// object[]. No failure is retried: lost connections and timeouts are both reported as the
        /// type name followed by Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrInput;
            if (pDataIN is DBNull)
            {
                arrInput = new object[1];
                arrInput[0] = "";
            }
            else
            {
                arrInput = (object[])pDataIN;
            }
            try
            {
                object[] arrOutput;
                int ret = com.Generic(arrInput, out arrOutput);
                pDataOUT = arrOutput;
                return ret;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// This method and the ones after it, up to AsignaEmpresa, never reconnect. A failure other
        /// than a service fault is reported as the exception type name, two spaces, then the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The output array from the service is handed back to
        /// the caller through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arrPrograma = (object[])pArrPrograma;
                object[] arrOutput;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrOutput);
                pDataOUT = arrOutput;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result as it is. The input must be an object[]; otherwise
        /// the cast fails inside the try and the general catch reports it.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arrInput = (object[])pDataIN;
                return com.GenerarRMT(arrInput);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrInput = (object[])pDataIN;
                com.AsignaEmpresa(arrInput);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// On a lost connection or a timeout, this reconnects once and repeats the call with the
        /// same pDataIN. It casts pDataIN again because the arrays declared in the try block are
        /// out of scope in the catch blocks.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrInput = (object[])pDataIN;
                object[] arrOutput;
                int rs = com.EjecutarSQL(arrInput, out arrOutput, out pStError);
                pDataOUT = arrOutput;
                return rs;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] arrInput = (object[])pDataIN;
                object[] arrOutput;
                int rs = com.EjecutarSQL(arrInput, out arrOutput, out pStError);
                pDataOUT = arrOutput;
                return rs;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] arrInput = (object[])pDataIN;
                object[] arrOutput;
                int rs = com.EjecutarSQL(arrInput, out arrOutput, out pStError);
                pDataOUT = arrOutput;
                return rs;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// A faulted channel is aborted, because Close on a faulted WCF channel throws. Any other
        /// channel is closed normally, which ends the session with the service. Nothing happens if
        /// Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                    return;
                }
                ((IClientChannel)com).Close();
            }
        }
    }
}
