/*
 * Exposes a remote data and login service to COM clients by forwarding each call to the matching
 * operation on a WCF channel built by Set_Appserver. Most methods first turn DBNull or loosely
 * typed input into the object[] the contract expects, make the remote call, and then map failures
 * to COMException. On a dropped connection or a timeout, several methods call InicializaServer,
 * which rebuilds the channel and replays the input stored by the last ProgramLogin call.
 * Set_Appserver must come before any other call, and ProgramLogin must succeed before a relogin
 * can work.
 */
using System;
using Midas;
using KactusDiscovery;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KNmPr23mBD
{
    /// <summary>
    /// COM-registered gateway class. AutoDual generates a dual class interface from the public
    /// members, so COM clients can bind both early and late. Each public method forwards to the
    /// same-named operation on the channel held in com.
    /// </summary>
    [Guid("4A467D15-614B-45CF-A853-57FC6BF0E998")]
    [ProgId("KNmPr23mBD.KNmPr23m")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmPr23m:IKactusGateway, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the server. It is null until Set_Appserver runs, and every Set_Appserver call
        /// replaces it. Any call made before that fails with NullReferenceException, which the
        /// generic catch wraps as a COMException.
        /// </summary>
        ServiceReference.IKNmPr23mWCF com;
        /// <summary>
        /// Fixed user-facing text telling the user that the inactivity time was exceeded and they
        /// must log in again. It is appended straight after the exception's full type name, so
        /// "System.TimeoutException" + Message reaches the caller as one run-together string, or
        /// with two spaces between them in the later methods.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        //***
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint values saved by Set_Appserver so InicializaServer can rebuild the channel
        /// without the caller supplying them again.
        /// </summary>
        string g_host;
        string g_port;
        //***
        private void InicializaServer()
        {
            // This creates a new channel from the stored endpoint values. The old, broken channel
            // is aborted and replaced.
            Set_Appserver(g_host, g_port);
            // The stored login input is replayed on the new channel. A return of 1 means the
            // server refused it or the connection dropped again, and either stops the retry that
            // follows.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        /// <summary>
        /// Saves the endpoint and then swaps channels. The old channel is aborted rather than
        /// closed, because Close on a faulted channel throws and Abort does not.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The contract requires a session, so a new channel starts a new session. Login state
            // from the old channel does not carry over, which is why InicializaServer logs in
            // again after calling this.
            com = new ServiceWrapper<ServiceReference.IKNmPr23mWCF>(host, port).Channel;
        }
        //******************************************************************************************************//
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object valor;
            try
            {
                valor = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM receives as a null VARIANT
                // instead of an empty one.
                if (valor == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return valor;
                }
            }
            catch (FaultException ex)
            {
                // A FaultException carries the server's own error, so only its message is passed
                // on, without the type name.
                throw new COMException(ex.Message);
            }
            // The server may already have applied the delta, so after the relogin it is not sent
            // again: the caller gets the error and decides.
            catch (CommunicationException ex)
            {
                // If the relogin itself fails, InicializaServer's COMException leaves this block
                // instead of the one below, so the caller sees the login error text.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        //******************************************************************************************************//
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            // The remote call receives "" instead of a null CommandText.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull parameters become "" and then, in the else branch, a one-element array. For
            // example, DBNull gives {""}, a single value 5 gives {5}, and an object[] {a, b} is
            // passed through unchanged.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] Param;
            if (Params is object[])
            {
                Param = (object[])Params;
            }
            else
            {
                Param = new object[1];
                Param[0] = Params;
            }
            try
            {
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Param, ref OwnerData);
                // After the call the caller's Params is reset to "". The server's ref-updated
                // Param array is not handed back.
                Params = "";
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // After a relogin, the same request is sent exactly once more, with the same
                // arguments. An exception from this second call is not caught here, so it leaves
                // unwrapped.
                InicializaServer();
                object resultado2 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Param, ref OwnerData);
                Params = "";
                return resultado2;

            }
            catch (TimeoutException)
            {
                // A timeout is handled the same way as a dropped connection: relogin, then one
                // repeat of the request.
                InicializaServer();
                object resultado2 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Param, ref OwnerData);
                Params = "";
                return resultado2;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        //******************************************************************************************************//
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] datos;
            // Any non-DBNull Data is cast directly to object[]. A value of another type throws
            // InvalidCastException here, before the try, so it is not turned into a COMException
            // by this method.
            if (!(Data is DBNull))
            {
                datos = (object[])Data;
            }
            else
            {
                // DBNull is sent as the one-element array {""}.
                datos = new object[1];
                datos[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, datos);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // A read request is repeated once after the relogin. An exception from the repeat
                // is not wrapped.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, datos);
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_GetRecords, a timeout here causes no relogin and no retry. The caller
                // only gets the type name plus the inactivity text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {

                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        //******************************************************************************************************//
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
                // Same pattern: a dropped connection triggers a relogin and one repeat, while a
                // timeout is only reported.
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
        //******************************************************************************************************//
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
                // Relogin and a single repeat on a dropped connection. OwnerData is passed by ref
                // to both attempts, so the second call sees whatever value the first call left in
                // it.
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
        //******************************************************************************************************//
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
                // Relogin and a single repeat on a dropped connection. A timeout falls through to
                // the COMException below.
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
        //******************************************************************************************************//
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
                // A dropped connection is reported with the exception's message only. There is no
                // relogin and no inactivity text, and com stays the same channel.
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
        //******************************************************************************************************//
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and the call, so the input of a failed
                // attempt becomes the replay input for the next InicializaServer.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException, which the last catch wraps as a
                // COMException.
                object[] datainobject = (object[])p_data_in;

                object[] dataoutobject;
                // The server's result code is returned unchanged. InicializaServer treats 1 as
                // failure.
                int res = com.ProgramLogin(datainobject, out dataoutobject, out p_txtError);
                p_data_out = dataoutobject;
                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A dropped connection or a timeout does not throw. It reports result 1 with the
                // exception message and a boxed 0 as output, which is the shape InicializaServer
                // checks for.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
        //******************************************************************************************************//
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] datos;
            // DBNull is sent as {""}. Any other value must already be an object[], or the cast
            // throws before the try.
            if (pDataIN is DBNull)
            {
                datos = new object[1];
                datos[0] = "";
            }
            else
            {
                datos = (object[])pDataIN;
            }
            try
            {
                object[] dataoutobject;
                int res = com.Generic(datos, out dataoutobject);
                pDataOUT = dataoutobject;
                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {

                // A dropped connection and a timeout are both reported without any relogin, so
                // later calls keep using the same channel.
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
        //******************************************************************************************************//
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
                // From here on, the type name and the text are separated by two spaces.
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
        //******************************************************************************************************//
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // There is no relogin on any failure. Every exception becomes a COMException.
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
        //******************************************************************************************************//
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument becomes a COMException whose
                // text starts with System.InvalidCastException.
                object[] arrprograma = (object[])pArrPrograma;
                object[] dataoutobject;
                com.BuscarPathProgramaArreglo(arrprograma, pStParams, pStTipUsua, pStCodUsua, out dataoutobject);
                // The out value is set only after a successful call. Each failure path throws, so
                // the caller never reads an unassigned output.
                pDataOUT = dataoutobject;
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
        //******************************************************************************************************//
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] datain = (object[])pDataIN;
                // The server's integer is returned as-is, and the cast to object[] happens inside
                // the try.
                return com.GenerarRMT(datain);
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
        //******************************************************************************************************//
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] datain = (object[])pDataIN;
                // There is no return value and no relogin. Failures surface only as COMException.
                com.AsignaEmpresa(datain);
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

        /// <summary>
        /// Runs SQL on the server. A dropped connection or a timeout triggers one relogin but no
        /// repeat, because the statement may already have run before the drop.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] datain = (object[])pDataIN;
                object[] dataoutobject;
                int dataoutint = com.EjecutarSQL(datain, out dataoutobject, out pStError);
                // pStError is filled by the server call itself. On any exception the method
                // throws, so neither output value reaches the caller.
                pDataOUT = dataoutobject;
                return dataoutint;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        //******************************************************************************************************//
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        //******************************************************************************************************//
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel can only be aborted, because Close would throw. Any other
                // state is closed, which ends the server session. The field is not cleared, so a
                // later call after Dispose still uses this channel.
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
    }
    //******************************************************************************************************//
    [Guid("C7438989-A722-4740-A5B0-C0A0E22D28B6")]
    [ComVisible(true)]
    public interface IKactusGateway
    {
        /// <summary>
        /// COM interface implemented by KNmPr23m. Set_Appserver must be called first, because every
        /// other member forwards to the channel it creates.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns the server's result code, or 1 with a message when the connection drops or times
        /// out.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
