/*
 * Exposes a WCF session service to COM clients as a proxy. Each member forwards its call through
 * the channel held in `com` and turns WCF fault, communication, timeout and other exceptions into
 * COMException. Set_Appserver must run before any other call: it stores host and port and builds
 * the channel. ProgramLogin keeps its input so that InicializaServer can rebuild the channel and
 * log in again with the same data. On a CommunicationException, the AS_ read methods,
 * AS_ApplyUpdates and EjecutarSQL reconnect and repeat the call once; the other members only
 * report the failure. Dispose closes the channel, or aborts it when it is faulted.
 */
namespace KNmHembaBD
{
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using Midas;


    /// <summary>
    /// AutoDual exposes the class's public members to COM through a dual interface, and the ProgId
    /// lets COM clients create the object by name.
    /// </summary>
    [ComVisible(true), Guid("D113C842-547A-4C68-A91C-831EFA4038BD")]
    [ClassInterface(ClassInterfaceType.AutoDual), ProgId("KNmHembaBD.KNmHemba")]
    public class KNmHemba : IKNmHemba, IAppServer, IDisposable
    {
        /// <summary>
        /// Replaced by each Set_Appserver call, which aborts the old channel.
        /// </summary>
        ServiceReference.IKNmHembaWCF com;

        /// <summary>
        /// If the channel breaks, this reconnects and sends the updates once more. Any partial
        /// effect of the first attempt is not undone. On a timeout the server may already have
        /// applied them, so it reconnects and reports the timeout without sending them again.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // The type order of the catch clauses matters. FaultException derives from
            // CommunicationException, so it must be caught first, or a fault returned by the
            // service would start a reconnect.
            try
            {
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop passes to the caller as a
                // null variant instead of an empty one.
                if (ret == null) return DBNull.Value;
                else return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Anything thrown by this second attempt or by InicializaServer leaves the method
                // unwrapped. The other catch clauses of the same try do not cover code that runs
                // inside a catch.
                InicializaServer();
                {
                    object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                    if (ret == null) return DBNull.Value;
                    else return ret;

                }
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                // The type name is joined to the message with no separator. A timeout gives the
                // full type name of TimeoutException followed directly by the inactivity text.
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The null and DBNull inputs are normalised before the call. Params as DBNull becomes
            // "", which is then wrapped to [""]; Params 5 becomes [5]; an object[] is passed
            // through unchanged.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";

            object[] cpParams;
            if (Params is object[])
                cpParams = (object[])Params;
            else
            {
                cpParams = new object[1];
                cpParams[0] = Params;
            }

            try
            {
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref cpParams, ref OwnerData);

                // Params is reset to "", so any values the service returns through cpParams by ref
                // are not passed back to the COM caller.
                Params = "";
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                {
                    object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref cpParams, ref OwnerData);

                    Params = "";
                    return resultado;
                }
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here also reconnects and repeats the call.
                InicializaServer();
                {
                    object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref cpParams, ref OwnerData);

                    Params = "";
                    return resultado;
                }
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] cData;
            // Any value other than DBNull is cast to object[]. This cast sits outside the try, so
            // a non-array value raises an InvalidCastException that reaches COM unwrapped.
            if (!(Data is DBNull))
                cData = (object[])Data;
            else
            {
                // DBNull data is sent as the one-element array [""].
                cData = new object[1];
                cData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, cData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                {
                    return com.AS_DataRequest(ProviderName, cData);
                }
            }
            catch (TimeoutException ex)
            {
                // A timeout is reported without reconnecting, so the next call goes through the
                // same channel.
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Follows the same pattern as AS_DataRequest: one reconnect and retry on a communication
        /// failure, and only a report on a timeout.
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
            catch (CommunicationException)
            {
                InicializaServer();
                {
                    return com.AS_GetProviderNames();
                }
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// OwnerData is passed by ref in both attempts, so the caller gets the value written by
        /// whichever attempt completes.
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
            catch (CommunicationException)
            {
                InicializaServer();
                {
                    return com.AS_GetParams(ProviderName, ref OwnerData);
                }
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is passed through unconverted, so whatever the COM caller supplies goes to the
        /// service as it is.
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
            catch (CommunicationException)
            {
                InicializaServer();
                {
                    return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
                }
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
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
                // No attempt is repeated here. A communication failure surfaces only as its
                // message, without the type name.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The raw input is stored before the cast, so InicializaServer replays the most
                // recent login data even if this call then fails.
                g_data_in = p_data_in;               
                // A non-array input throws InvalidCastException inside the try. The last catch
                // turns it into a COMException that carries only the message.
                object[] cpData_in = (object[])p_data_in;
                object[] cpData_out;
                int result=com.ProgramLogin(cpData_in, out cpData_out, out p_txtError);
                p_data_out = cpData_out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }            
            catch (CommunicationException cex)
            {
                // Connection and timeout failures are not thrown. The caller gets result 0,
                // p_data_out set to 0, and the exception text in p_txtError.
                p_data_out = 0;
                p_txtError = cex.Message;
                return 0;
            }
            
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pParametros;
            // DBNull input becomes [""]. Any other non-array value fails at the cast below,
            // outside the try, and reaches COM unwrapped.
            if (pDataIN is DBNull)
            {
                pParametros = new object[1];
                pParametros[0] = "";
            }
            else
                pParametros = (object[])pDataIN;

            try
            {
                object[] cpData_out;
                int result = com.Generic(pParametros, out cpData_out);
                pDataOUT = cpData_out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A communication failure is reported with the inactivity text and no reconnect,
                // in the same way as a timeout.
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);                
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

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
                // From here on, the messages put two spaces between the exception type name and
                // the text.
                throw new COMException(ex.GetType().FullName + "  " +  InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " +  InactivityMessage);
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
                // pStCodProg is forwarded as it is. A null string reaches the service unchanged.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }


        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
               // The cast is inside the try, so a non-array pArrPrograma becomes a COMException
               // with the cast exception's type name and message.
               object[] cpArrPrograma = (object[])pArrPrograma;
                object[] cpData_out;

                com.BuscarPathProgramaArreglo(cpArrPrograma, pStParams, pStTipUsua, pStCodUsua, out cpData_out);
                // The out array is handed back as object, so the COM caller receives it as an
                // array variant.
                pDataOUT = cpData_out;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }



        }
        
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // A DBNull or other non-array input fails at this cast and is reported through the
                // final catch.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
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
                // The call has no result, so success means only that no exception was raised.
                com.AsignaEmpresa((object[])pDataIN);
                
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// On a connection failure, the SQL is sent again after a new login, so a statement that
        /// ran before the failure may run twice. On a timeout the statement may already have run,
        /// so it logs in again and reports the timeout without sending it again.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] cpData_in = (object[])pDataIN;
                object[] cpData_out;
                int result = com.EjecutarSQL(cpData_in, out cpData_out,out pStError);
                pDataOUT = cpData_out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                {
                    // The cast is repeated because the locals of the try block are out of scope in
                    // the catch.
                    object[] cpData_in = (object[])pDataIN;
                    object[] cpData_out;
                    int result = com.EjecutarSQL(cpData_in, out cpData_out,out pStError);
                    pDataOUT = cpData_out;
                    return result;
                }
            }
            catch (TimeoutException ex)
            {
                // The channel is rebuilt and the user logged in again before the error is thrown,
                // so the caller's next call goes through a fresh session.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        /// <summary>
        /// This text is shared by every wrapper as the message for timeouts and for communication
        /// failures that are not retried.
        /// </summary>
        string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM creates the object through this parameterless constructor. `com` stays null until
        /// Set_Appserver runs, so any other call made first throws NullReferenceException, which is
        /// then wrapped as a COMException.
        /// </summary>
        public KNmHemba()
        {
        }
        /// <summary>
        /// Rebuilds the channel from the host and port saved by the last Set_Appserver call, then
        /// repeats the last ProgramLogin with its stored input.
        /// </summary>
        void InicializaServer()
        {

            Set_Appserver(g_host, g_port);
            // Only a result of 1 counts as a failed login, and it is raised with the server's
            // error text. Any other result, including the 0 that ProgramLogin returns on a
            // connection failure, lets the caller go on to its retry.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                    throw new COMException(g_Txterror);
            }
        }
        /// <summary>
        /// The login input kept for replay. It is written on every ProgramLogin call, including the
        /// one made inside InicializaServer.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the replayed login's output, which nothing else reads.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Holds the error text of the replayed login, used as the COMException message when that
        /// login fails.
        /// </summary>
        string g_Txterror;
        string g_host;
        string g_port;
        /// <summary>
        /// Saves the endpoint first so that InicializaServer can rebuild the same channel later.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            // Each call builds a new channel and aborts the one it replaces, which is often faulted.
            IClientChannel old = com as IClientChannel;
            // The new channel is assigned before the old one is aborted, so `com` never points to
            // an aborted channel during the swap.
            com = (new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmHembaWCF>(valueA, valueB)).Channel;
            if (old != null)
                old.Abort();
        }
        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Close on a faulted WCF channel throws, so a faulted channel is aborted instead. The
        /// field is not cleared, so later calls still reach the closed channel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if ((com as IClientChannel).State == CommunicationState.Faulted)
                {
                    (com as IClientChannel).Abort();
                }
                else
                {
                    (com as IClientChannel).Close();
                }
            }
        }
    }
}
