/*
 * Exposes a COM-visible object that forwards each call from a COM client to a session-based WCF
 * service through the channel held in com, converting COM variants to and from the object[] arrays
 * the contract uses. Set_Appserver must run first to build the channel, and ProgramLogin should
 * follow, because its input is kept for later re-login. Every operation rethrows service faults as
 * COMException. Several operations react to a broken channel by calling InicializaServer, which
 * rebuilds the channel from the saved endpoint values, replays the saved login, and then repeats
 * the call once. Timeouts are handled per operation: some re-login and retry, some re-login and
 * report the inactivity message, and most only report it.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using KAcPlanHBD.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;
using Microsoft.Win32;

namespace KAcPlanHBD
{
    /// <summary>
    /// Lists the custom operations for COM clients; the AS_ members of the class reach COM through
    /// the dual class interface generated for KAcPlanH.
    /// </summary>
    [Guid("546967A9-3CEE-4D8A-B524-C40B810A86FA")]
    [ComVisible(true)]
    public interface IKAcPlanH
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int GenerarHistorico(object pDataIn, out object pDataOut, out string pStError);
        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }

    /// <summary>
    /// Each public method wraps the matching call on com, and each turns WCF failures into
    /// COMException so COM callers see an HRESULT error rather than a .NET exception type.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("5CC9DA05-E0BD-42AC-B1D8-F4C8237BFFAE")]
    [ComVisible(true)]
    [ProgId("KAcPlanHBD.KAcPlanH")]
    public class KAcPlanH : IKAcPlanH, IDisposable, IAppServer
    {
        /// <summary>
        /// The proxy channel for the service contract; it is cast to IClientChannel for abort and
        /// close, and it stays null until Set_Appserver runs.
        /// </summary>
        private IKAcPlanHWCF com;
        /// <summary>
        /// Holds the last input given to ProgramLogin, so that InicializaServer can replay the same
        /// login on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// g_data_out and g_Txterror receive the outputs of a replayed login; the error text
        /// becomes the COMException message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// g_valueA and g_valueB are the last arguments to Set_Appserver and are reused unchanged
        /// whenever the channel is rebuilt.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Inactivity text appended to timeout and some communication errors, telling the user the
        /// idle time was exceeded and to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Builds no channel, so every operation needs a prior Set_Appserver call; before it, a
        /// call on the null com is caught by the general catch and surfaces as a COMException.
        /// </summary>
        public KAcPlanH()
        {
        }

        #region IAppServer Members

        private void InicializaServer()
        {
            // The channel is rebuilt before the login because the contract requires sessions: a
            // new channel starts a new server session, so the login has to be replayed on it
            // before the original call can be repeated.
            Set_Appserver(g_valueA, g_valueB);
            // Only a result of 1 is treated as a login failure. ProgramLogin also returns 1 when
            // the login call fails on communication or timeout, so that case throws here too.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        #region AppServer        

        /// <summary>
        /// Both values are saved so that InicializaServer can rebuild the channel later. Calling
        /// this again aborts the previous channel before it is replaced.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            if (this.com != null)
                ((IClientChannel)this.com).Abort();

            // The old channel has already been aborted, so a faulted channel is never reused after
            // this point.
            this.com = new ServiceWrapper<IKAcPlanHWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Forwards to the server. On a communication failure, it logs in again and retries once;
        /// on a timeout it logs in again and reports the inactivity message. A failure in the retry
        /// leaves the method as the WCF exception itself, because sibling catch clauses do not
        /// handle exceptions thrown from a catch block.
        /// </summary>
        public Object AS_ApplyUpdates(String ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch must stay first;
            // otherwise service faults would trigger a re-login and retry. TimeoutException is
            // separate from both.
            try
            {
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is turned into DBNull so that COM callers receive a Null variant.
                if (ret == null)
                    return DBNull.Value;

                return ret;
            }
            catch (FaultException e)
            {
                // Fault messages come from the service and are passed on without the exception
                // type name.
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (ret == null)
                    return DBNull.Value;

                return ret;
            }
            catch (TimeoutException e)
            {
                // The updates may have been applied before the reply timed out, so they are not sent
                // again.
                InicializaServer();
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is replaced by an empty string before it is sent.
            if (CommandText == null)
                CommandText = "";

            // A Null variant in Params is changed to an empty string, so the wrapping below sends
            // it as a one-element array.
            if (Params is DBNull)
                Params = "";

            object[] parms;
            // The contract takes object[], so a scalar is wrapped: Params = 5 becomes {5}, and a
            // DBNull becomes {""} via the step above; an existing array is sent as is.
            if ((Params is object[]) && (Params != System.DBNull.Value))
                parms = (object[])Params;
            else
                parms = new object[] { Params };

            try
            {
                object rdt = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parms, ref OwnerData);
                // Params comes back to the caller as an empty string; the array the server may
                // have updated through the ref argument is not copied back.
                Params = "";
                return rdt;
            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                object rdt = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parms, ref OwnerData);
                Params = "";

                return rdt;
            }
            catch (TimeoutException e)
            {
                // Unlike AS_ApplyUpdates, a timeout here leads to a re-login and one repeated
                // request.
                InicializaServer();
                object rdt = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parms, ref OwnerData);
                Params = "";
                return rdt;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            object[] _Data;

            // A Null variant becomes {""}; any other value is cast to object[] outside the try, so
            // a non-array input throws InvalidCastException without being wrapped as a
            // COMException.
            if (Data is DBNull)
                _Data = new object[] { "" };
            else
                _Data = (object[])Data;

            try
            {

                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                // One retry after re-login; a second communication failure leaves the method as
                // the WCF exception.
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (TimeoutException e)
            {
                // A timeout only reports the inactivity message; no re-login is done here.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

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
            catch (CommunicationException e)
            {
                InicializaServer();
                // Same single retry after re-login as the other AS_ reads.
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

        public Object AS_GetParams(String ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                // The OwnerData reference is passed again on the retry, carrying whatever the
                // failed call left in it.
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

        public Object AS_RowRequest(String ProviderName, Object Row, int RequestType, ref object OwnerData)
        {
            try
            {

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                // One retry after re-login, with the same row and request type.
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

        public void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // AS_Execute never retries: a communication failure is reported with its own
                // message and no re-login.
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

        #endregion

        #endregion       

        #region IDisposable Members

        public void Dispose()
        {
            // Dispose leaves com set, so the object should not be used again afterwards.
            if (this.com != null)
            {
                IClientChannel channel = (IClientChannel)this.com;
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                    return;
                }
                // Close lets the channel end its session in an orderly way.
                channel.Close();
            }
        }

        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region Operaciones Personalizadas

        #region KAcPlanH

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call, so even a failed login leaves it as the data
                // that InicializaServer will replay.
                g_data_in = p_data_in;

                object[] lDataIN = (object[])p_data_in;
                object[] lDataOUT;

                // The return code comes from the server unchanged; callers, including
                // InicializaServer, treat 1 as failure.
                int value = com.ProgramLogin(lDataIN, out lDataOUT, out p_txtError);
                p_data_out = lDataOUT;

                return value;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // On communication or timeout failure, the method returns the failure code 1 with the
                // exception text instead of throwing. The output value is the integer 0, not an array.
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

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lDataIN;
            // A Null variant becomes {""}; any other input is cast outside the try, so a non-array
            // value throws InvalidCastException unwrapped.
            if (pDataIN is System.DBNull)
                lDataIN = new object[] { "" };
            else
                lDataIN = (object[])pDataIN;

            try
            {
                object[] lDataOUT;
                int rdt = com.Generic(lDataIN, out lDataOUT);
                pDataOUT = lDataOUT;

                return rdt;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Generic never re-logs in or retries; communication failures and timeouts both
                // give the inactivity message.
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

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // No retry here; every failure is reported as a COMException.
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // In these operations the type name and the text are separated by two spaces.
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
                // ActualizarSalidas follows the same rule: no re-login, and communication failures
                // and timeouts both report the inactivity message.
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

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            object[] lArrPrograma;
            object[] lDataOUT;

            try
            {
                // This cast is inside the try, so a non-array input ends in the general catch as a
                // COMException naming InvalidCastException.
                lArrPrograma = (object[])pArrPrograma;

                com.BuscarPathProgramaArreglo(lArrPrograma, pStParams, pStTipUsua, pStCodUsua, out lDataOUT);

                pDataOUT = lDataOUT;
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

        public int GenerarRMT(object pDataIN)
        {
            object[] lDataIN;

            try
            {
                // The cast is inside the try, as in BuscarPathProgramaArreglo, so a bad input
                // becomes a COMException.
                lDataIN = (object[])pDataIN;
                return com.GenerarRMT(lDataIN);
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
            object[] lDataIN;

            try
            {
                // No retry: a broken channel is reported with the inactivity message.
                lDataIN = (object[])pDataIN;

                com.AsignaEmpresa(lDataIN);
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
        /// The input must be an object[]. On a communication failure, the method logs in again and
        /// runs the statement a second time. On a timeout it logs in again and reports the
        /// inactivity message without sending the statement again.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] lDataIN;
            object[] lDataOUT;
            int ret;

            try
            {
                // A failed cast here goes to the general catch, never to the retry branch.
                lDataIN = (object[])pDataIN;
                ret = com.EjecutarSQL(lDataIN, out lDataOUT, out pStError);
                pDataOUT = lDataOUT;

                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();

                // The cast is repeated because a variable assigned inside try is not definitely
                // assigned in a catch block.
                lDataIN = (object[])pDataIN;
                ret = com.EjecutarSQL(lDataIN, out lDataOUT, out pStError);
                pDataOUT = lDataOUT;

                return ret;
            }
            catch (TimeoutException ex)
            {
                // The statement may have run before the reply timed out, so it is not sent again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarHistorico(object pDataIn, out object pDataOut, out string pStError)
        {
            object[] lpDataIn;
            object[] lpDataOut;
            int rdt;

            try
            {
                lpDataIn = (object[])pDataIn;
                // GenerarHistorico never retries; communication failures and timeouts both report
                // the inactivity message.
                rdt = com.GenerarHistorico(lpDataIn, out lpDataOut, out pStError);
                pDataOut = lpDataOut;
                return rdt;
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
        /// This logs in again once and repeats the call on communication or
        /// timeout failure. A second failure propagates as the raw WCF exception.
        /// </summary>
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            object[] lpDataIn;
            object[] lpDataOut;
            int rdt;
            try
            {
                lpDataIn = (object[])pDataIn;
                rdt = com.Progreso(lpDataIn, out lpDataOut, out pStError);
                pDataOut = lpDataOut;
                return rdt;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();

                // Recast for the same definite-assignment reason as in EjecutarSQL.
                lpDataIn = (object[])pDataIn;
                rdt = com.Progreso(lpDataIn, out lpDataOut, out pStError);
                pDataOut = lpDataOut;

                return rdt;
            }
            catch (TimeoutException e)
            {
                InicializaServer();

                lpDataIn = (object[])pDataIn;
                // After a timeout the call is sent again, unlike EjecutarSQL, so the server
                // receives the same input twice.
                rdt = com.Progreso(lpDataIn, out lpDataOut, out pStError);
                pDataOut = lpDataOut;

                return rdt;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion    

        #endregion
    }
}
