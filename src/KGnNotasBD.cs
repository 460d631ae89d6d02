/*
 * Exposes to COM clients a class that forwards data-provider calls (the AS_* methods of
 * Midas.IAppServer) and a set of application operations to a WCF service that requires a session,
 * through the IKGnNotasWCF channel held in com. Set_Appserver must run first, because it creates
 * the channel from its two arguments and caches them; ProgramLogin then sends the login data and
 * caches it too. Most methods convert COM variants such as DBNull or boxed arrays into the
 * object[] shapes the contract expects, and turn WCF exceptions into COMException. On a
 * communication failure several methods call InicializaServer, which rebuilds the channel and
 * replays the cached login, and then repeat their call once.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KGnNotasBD.ServiceReference;

namespace KGnNotasBD
{
    /// <summary>
    /// The COM-visible contract for the methods outside Midas.IAppServer. COM clients bind to this
    /// fixed GUID, so changing the GUID or the member order breaks existing clients.
    /// </summary>
    [Guid("4F56FA5B-0BD6-4EA0-87F4-02678E1F318F"),
   ComVisible(true)]
    public interface IKGnNotas
    {
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Returns the service's result code. InicializaServer treats 1 as a failed login and every
        /// other value as success.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual makes every public member visible to late- and early-bound COM callers, including
    /// the AS_* methods. The ProgId is the name those callers use to create the object.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual),
    Guid("EC4BD2D6-8E7D-4A9A-A535-6EB387385825"),
    ProgId("KGnNotasBD.KGnNotas"),
    ComVisible(true)]
    public class KGnNotas : IDisposable, Midas.IAppServer ,IKGnNotas
    {
        /// <summary>
        /// Appended to exception type names in the COMException text so the user is told the idle
        /// time ran out and they must log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Stays null until Set_Appserver runs. A call made before that throws
        /// NullReferenceException, which most methods wrap as a COMException carrying that type
        /// name.
        /// </summary>
        IKGnNotasWCF com;

        /// <summary>
        /// The last login input and its results, kept so that InicializaServer can replay the same
        /// login on a new channel.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The two arguments of the last Set_Appserver call, reused by InicializaServer to build a
        /// replacement channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Creates no channel. The object cannot be used until Set_Appserver is called.
        /// </summary>
        public KGnNotas()
        {
            
            
        }

        #region Apply Update's Methods 

        /// <summary>
        /// Reconnect step used by the retrying catch blocks. It rebuilds the channel from the
        /// cached arguments and replays the cached login. It throws only when the login returns 1,
        /// carrying the server's error text. A login that itself fails to communicate returns 0, so
        /// the caller goes on to its retry on the new channel.
        /// </summary>
        private void InicializaServer()
        {

            Set_Appserver(g_valueA, g_valueB);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            { throw new COMException(g_Txterror); }

        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;

            // Replaces the current channel and aborts the previous one. Every later call goes
            // through this channel until it is replaced again.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new KactusDiscovery.ServiceWrapper<IKGnNotasWCF>(valueA, valueB).Channel;

        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Passes the delta to the service. On a communication failure it reconnects and sends it
        /// again, so the server may get the same delta twice if the first attempt reached it. On a
        /// timeout it reconnects and does not send it again.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its clause must come before
            // the CommunicationException one. Faults reported by the server are surfaced with
            // their message and never retried.
            try
            {
                object ret_val = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret_val == null)
                {

                    // A null result becomes DBNull.Value, which the COM caller receives as a Null
                    // variant.
                    return DBNull.Value;

                }
                else
                {
                    return ret_val;
                }
            }

            catch (FaultException e)
            { throw new COMException(e.Message); }

            catch (CommunicationException)
            {
                // The retry runs inside the catch block. An exception it raises is not handled by
                // the clauses that follow, so it leaves the method unwrapped.
                InicializaServer();
                object ret_val = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret_val == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return ret_val;
                }
            }

            catch (TimeoutException x) 
            {
                // The server may still apply the delta, so it is not sent again.
                InicializaServer();
                throw new COMException(x.GetType().FullName + Message);
            }
            catch (Exception e)
            { throw new COMException(e.GetType().FullName + e.Message); }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] DataIn;

            // The contract receives an empty string rather than null when no command text is
            // given.
            if (CommandText == null)
                CommandText = "";

            // A DBNull Params first becomes an empty string, and the else branch then wraps it, so
            // the service receives { "" }.
            if (Params is DBNull)
                Params = "";

            // An array is passed through as it is; any other value is wrapped. For example, Params
            // = 5 is sent as { 5 }.
            if (Params is object[])
            {
                DataIn = (object[])Params;
            }
            else
            {
                DataIn = new object[1];
                DataIn[0] = Params;
            }

            try
            {
                object ret_val = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref DataIn, ref OwnerData);
                // On success Params is always reset to an empty string. Whatever the service
                // writes back into DataIn through ref is not copied into Params.
                Params = "";
                return ret_val;
            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object ret_val = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref DataIn, ref OwnerData);
                Params = "";
                return ret_val;
            }

            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects and repeats the read.
                InicializaServer();
                object ret_val = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref DataIn, ref OwnerData);
                Params = "";
                return ret_val;
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] DataIn;

            // Any value other than DBNull is cast to object[] outside the try block. A non-array
            // value therefore throws InvalidCastException to the caller without being wrapped.
            if (!(Data is DBNull))
            {
                DataIn = (object[])Data;
            }
            else
            {
                DataIn = new object[1];
                DataIn[0] = "";
            }

            try
            {
                // Communication failures are retried once after a reconnect; timeouts are not
                // retried.
                return com.AS_DataRequest(ProviderName, DataIn);
            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, DataIn);
            }

            catch (TimeoutException x)
            {
                // A timeout is not retried here, unlike in AS_GetRecords; the caller is asked to log
                // in again.
                throw new COMException(x.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        public object AS_GetProviderNames()
        {
            try
            {
                // Follows the AS_DataRequest pattern: one retry after a reconnect on a
                // communication failure, and a relogin message on a timeout.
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

            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData travels by ref, so the retry after a reconnect sends whatever value
                // the failed first attempt left in it.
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

            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Same retry pattern as AS_GetParams. Row is sent without any conversion.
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

            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Unlike the other AS_* methods, a communication failure is not retried here; its
                // message is passed straight to the caller.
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

            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        public int ProgramLogin(
            object p_data_in, out object p_data_out, out string p_txtError)

        {
            try
            {

                // The input is stored before the cast and before the call, so a later reconnect
                // replays this login even if it failed.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException inside the try block. It is caught
                // by the general clause and rethrown as a COMException carrying only its message.
                object[] DataIn = (object[])p_data_in;
                object[] DataOut;
                int iResult = com.ProgramLogin(DataIn, out DataOut, out p_txtError);
                p_data_out = DataOut;
                return iResult;

            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException e)
            {
                // Communication failures and timeouts are returned as code 0, with a boxed 0 as
                // the output and the exception text as the error, instead of being thrown.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }

            catch (TimeoutException x)
            {
                p_data_out = 0;
                p_txtError = x.Message;
                return 0;
            }

            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// pDataIN: arreglo de datos de ingreso
        /// pDataOUT: arreglo de datos de salida
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] DataIn;
                       
            // A DBNull input is sent as { "" }. Any other value is cast outside the try block, so
            // a non-array value throws InvalidCastException unwrapped.
            if (pDataIN is DBNull)
            {
                DataIn = new object[1];
                DataIn[0] = "";
            }
            else
            {
                DataIn = (object[])pDataIN;
            }

            try
            {
                object[] DataOut;
                int iResult = com.Generic(DataIn, out DataOut);
                pDataOUT = DataOut;
                return iResult;

            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException e)
            {
                // Not retried. The text is the exception type name followed directly by Message,
                // with no separator between them.
                throw new COMException(e.GetType().FullName + Message);
            }

            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Busca fecha del servidor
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
                // From here on, two spaces separate the type name from the message text.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        public void ActualizarSalidas(String pStCodProg)
        {

            try
            {
                // No reconnect is attempted. Every failure reaches the caller as a COMException.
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

            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
            out Object pDataOUT)
        {

            try
            {
                // This cast is inside the try block, so a non-array argument becomes a
                // COMException prefixed with System.InvalidCastException.
                object[] DataIn = (object[])pArrPrograma;
                object[] DataOut;
                com.BuscarPathProgramaArreglo(DataIn, pStParams, pStTipUsua, pStCodUsua, out DataOut);
                pDataOUT = DataOut;
            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                object[] DataIn = (object[])pDataIN;
                // The service's integer result is returned unchanged. Failures are never retried.
                return com.GenerarRMT(DataIn);
            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                object[] DataIn = (object[])pDataIN;
                // Same pattern as GenerarRMT: the cast happens inside the try block and there is
                // no retry.
                com.AsignaEmpresa(DataIn);
            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {


            try
            {
                object[] DataIn = (object[])pDataIN;
                object[] DataOut;
                int iResult = com.EjecutarSQL(DataIn, out DataOut, out pStError);
                pDataOUT = DataOut;
                return iResult;
            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException)
            {

                InicializaServer();
                // The input is cast again because locals declared in the try block are out of
                // scope in a catch block.
                object[] DataIn = (object[])pDataIN;
                object[] DataOut;
                int iResult = com.EjecutarSQL(DataIn, out DataOut, out pStError);
                pDataOUT = DataOut;
                return iResult;
            }

            catch (TimeoutException x)
            {
                // The server may still run the SQL, so it is not sent again.
                InicializaServer();
                throw new COMException(x.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Only the current channel is released; Set_Appserver has aborted the ones it replaced.
        /// </summary>
        public void Dispose()
        {
            // Closing a faulted WCF channel throws, so a faulted channel is aborted and any other
            // channel is closed. Close sends any session teardown to the service.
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
