/*
 * Lets COM callers use a session-based WCF service through one COM-visible class. Each call on the
 * class's own interface, and on IAppServer, goes to an IKBpBanelWCF channel after DBNull or single
 * values are turned into the object[] the contract expects. Failures come back to the caller as
 * COMException. Set_Appserver must run first to build the channel, and ProgramLogin then logs in
 * and records its input. InicializaServer uses the stored address, binding name and login input to
 * rebuild the channel and log in again when some calls hit a lost channel (a few also on a
 * timeout), and most of those calls are then repeated once. Fault messages from the service pass
 * through unchanged, while most other failures get the exception type name put in front of the
 * text.
 */
using System;
using System.ServiceModel;
using KactusDiscovery;
using KBpBanelBD.ServiceReference;
using Midas;
using System.Runtime.InteropServices;

namespace KBpBanelBD
{
    /// <summary>
    /// COM contract for callers of KBpBanel. Each member maps onto an IKBpBanelWCF operation of the
    /// same name, and its object parameters are cast to or wrapped into object[] before sending.
    /// </summary>
    [Guid("7962F9F7-AC33-4DF0-A1D4-89AA4CF3A51F")]
    [ComVisible(true)]
    public interface IKBpBanel
    {
        /// <summary>
        /// valueA is stored as the service address and valueB as the binding name. Both are kept
        /// for later reconnects.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);

        /// <summary>
        /// p_data_in must be an object[]. It is also kept so that InicializaServer can replay the
        /// login on a rebuilt channel.
        /// </summary>
        int ProgramLogin(
            object p_data_in,
            out object p_data_out,
            out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(
            object pArrPrograma,
            string pStParams,
            string pStTipUsua,
            string pStCodUsua,
            out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(
            object pDataIN, out object pDataOUT, out string pStError);
    }

    // ------------------------------------------------------------------

    [ComVisible(true)]
    [Guid("05093521-203D-4F4A-83AE-C9A39FDA1061")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KBpBanelBD.KBpBanel")]
    public class KBpBanel : IKBpBanel, IAppServer, IDisposable
    {
        /// <summary>
        /// Put after the exception type name in the COMException that many of the calls below raise
        /// on a timeout or a lost channel.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Current service proxy. It stays null until Set_Appserver runs, so a call made earlier
        /// fails with a NullReferenceException, which the general catches turn into a COMException.
        /// </summary>
        private IKBpBanelWCF com;

        public object AS_ApplyUpdates(
            string ProviderName, object Delta, int MaxErrors,
            out int ErrorCount, ref object OwnerData)
        {
            // FaultException must be caught before CommunicationException, because it derives from
            // it. Otherwise an error reported by the service would trigger a reconnect and a
            // repeat of the update. After a timeout the server may already have applied the
            // delta, so the channel is rebuilt but the update is not repeated. A null result is
            // returned as DBNull.Value, so the COM caller receives a null variant rather than an
            // empty one.
            try { object valor = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); if (valor == null) { return DBNull.Value; } else { return valor; } }
            catch (FaultException exc) { throw new COMException(exc.Message); }
            catch (CommunicationException) { InicializaServer(); object valor = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); if (valor == null) { return DBNull.Value; } else { return valor; } }
           catch (TimeoutException exc) { InicializaServer(); throw new COMException(exc.GetType().FullName + Message); }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + exc.Message); }
        }

        /// <summary>
        /// Prepares its inputs for the contract. A null CommandText becomes an empty string and
        /// DBNull Params is sent as { "" }. An object[] is sent as is, and any other value is
        /// wrapped, so Params = 5 goes out as { 5 }. Unlike the other provider calls, it reconnects
        /// and repeats the request after a timeout as well as after a lost channel.
        /// </summary>
        public object AS_GetRecords(
            string ProviderName, int Count, out int RecsOut, int Options,
            string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] input_params;
            if (Params is object[] && !(Params is DBNull))
            {
                input_params = (object[])Params;
            }
            else
            {
                input_params = new object[1];
                input_params[0] = Params;
            }
            // Params is set to an empty string after each completed call, so whatever the service
            // writes back through input_params does not reach the caller. The repeated calls in
            // the catch blocks below sit outside the try, so a second failure is not turned into a
            // COMException here.
            try { object valor = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref input_params, ref OwnerData); Params = ""; return valor; }
            catch (FaultException exc) { throw new COMException(exc.Message); }
            catch (CommunicationException) { InicializaServer(); object valor = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref input_params, ref OwnerData); Params = ""; return valor; }
            catch (TimeoutException) { InicializaServer(); object valor = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref input_params, ref OwnerData); Params = ""; return valor; }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + exc.Message); }
        }

        /// <summary>
        /// Repeats the request once after a lost channel. A timeout is reported at once, without
        /// rebuilding the channel.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] input_data;
            // When Data is not DBNull it must be an object[]. Anything else fails the cast, which
            // is reported as a COMException, as the general catch below does. DBNull is sent as { "" }.
            if (!(Data is DBNull))
            {
                try { input_data = (object[])Data; }
                catch (Exception exc) { throw new COMException(exc.GetType().FullName + exc.Message); }
            }
            else
            {
                input_data = new object[1];
                input_data[0] = "";
            }
           // The repeated call after InicializaServer is outside any try, so if it also fails,
           // that exception leaves the method as thrown.
           try { return com.AS_DataRequest(ProviderName, input_data); }
            catch (FaultException exc) { throw new COMException(exc.Message); }
            catch (CommunicationException) { InicializaServer(); return com.AS_DataRequest(ProviderName, input_data); }
            catch (TimeoutException exc) { throw new COMException(exc.GetType().FullName + Message); }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + exc.Message); }
        }

        /// <summary>
        /// Follows the same pattern as AS_GetParams and AS_RowRequest: one reconnect and repeat
        /// after a lost channel, and a timeout reported with Message and no reconnect.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try { return com.AS_GetProviderNames(); }
            catch (FaultException exc) { throw new COMException(exc.Message); }
            catch (CommunicationException) { InicializaServer(); return com.AS_GetProviderNames(); }

            catch (TimeoutException exc) { throw new COMException(exc.GetType().FullName + Message); }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + exc.Message); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try { return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (FaultException exc) { throw new COMException(exc.Message); }
            catch (CommunicationException) { InicializaServer(); return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (TimeoutException exc) { throw new COMException(exc.GetType().FullName + Message); }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + exc.Message); }
        }

        public object AS_RowRequest(
            string ProviderName, object Row, int RequestType, ref object OwnerData)
         { try { return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (FaultException exc) { throw new COMException(exc.Message); }
            catch (CommunicationException) { InicializaServer(); return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (TimeoutException exc) { throw new COMException(exc.GetType().FullName + Message); }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + exc.Message); }
        }

        /// <summary>
        /// The only provider call that never reconnects. A lost channel is passed on with the bare
        /// exception message, and com is left unchanged, so later calls reach the same channel
        /// until one of them rebuilds it.
        /// </summary>
        public void AS_Execute(
            string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try { com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData); }
            catch (FaultException exc) { throw new COMException(exc.Message); }
            catch (CommunicationException exc) {throw new COMException(exc.Message); }
            catch (TimeoutException exc) { throw new COMException(exc.GetType().FullName + Message); }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + exc.Message); }
        }

        /// <summary>
        /// Input of the last ProgramLogin call, replayed by InicializaServer on a new channel.
        /// </summary>
        object g_data_in = null;
        /// <summary>
        /// Targets for the outputs of the replayed login. Only g_Txterror is read, as the
        /// COMException text when the replay returns 1.
        /// </summary>
        object g_data_out = null;
        string g_Txterror = null;
        /// <summary>
        /// Last address and binding name given to Set_Appserver, reused by InicializaServer to
        /// build a fresh channel.
        /// </summary>
        string g_address = null;
        string g_bindingName = null;

        /// <summary>
        /// Rebuilds the channel, then logs in again with the stored input, because under the
        /// contract's SessionMode.Required a new channel carries a new session. It throws only when
        /// the login returns 1. If the channel is lost during the login, ProgramLogin returns 0
        /// instead, and the caller goes on to repeat its own request.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_address, g_bindingName);
           if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// The object from ServiceWrapper's Channel must implement IClientChannel, because both
        /// this method and Dispose cast com to it.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_address = valueA;
            g_bindingName = valueB;

            // The channel being replaced, often faulted after a lost connection, is aborted so
            // that it is released.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<IKBpBanelWCF>(
                    valueA,
                    valueB)
                    .Channel;
        }

        /// <summary>
        /// Public parameterless constructor, which COM needs in order to create the class through
        /// its ProgId. No channel exists until Set_Appserver is called.
        /// </summary>
        public KBpBanel() { }

        /// <summary>
        /// Stores p_data_in before casting it, so even an input that fails the cast becomes the one
        /// InicializaServer replays. This method never reconnects.
        /// </summary>
        public int ProgramLogin(
            object p_data_in, out object p_data_out, out string p_txtError)
        {
             try { 
                g_data_in = p_data_in;
                object[] input_data = (object[])(p_data_in);
                object[] output_data;


               // On a lost channel or a timeout the catches below return 0, with the exception
               // message in p_txtError and a boxed integer 0 in p_data_out, instead of throwing.
               int v = com.ProgramLogin(input_data, out output_data, out p_txtError);
	                p_data_out = output_data;
                 return v; 
           }
            catch (FaultException exc) { throw new COMException(exc.Message); }
            catch (CommunicationException exc) { p_data_out = 0; p_txtError = exc.Message; return 0; }
            catch (TimeoutException exc) { p_data_out = 0; p_txtError = exc.Message; return 0; }
           catch (Exception exc) { throw new COMException(exc.Message); }
        }

       private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// DBNull is sent as { "" }, and any other input must already be an object[]. Neither a
        /// lost channel nor a timeout leads to a reconnect; both are reported with Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] input_data;
            if (pDataIN is DBNull)
            {
                input_data = new object[1];
                input_data[0] = "";
            }
            else
            {
                // This cast is outside the try, so an input of the wrong type leaves as an
                // InvalidCastException and is not turned into a COMException.
                input_data = (object[])pDataIN;

            }
            try { 
                object[] output_data; // corresponde al parametro OUT
                int resultado = com.Generic(input_data, out output_data);
               pDataOUT = output_data;
               return resultado; 
           }
            catch (FaultException exc) { throw new COMException(exc.Message); }
            catch (CommunicationException exc) { throw new COMException(exc.GetType().FullName + Message); }
            catch (TimeoutException exc) { throw new COMException(exc.GetType().FullName + Message); }
           catch (Exception exc) { throw new COMException(exc.GetType().FullName + exc.Message); }
        }

        /// <summary>
        /// Returns the DateTime exactly as the service sends it. This call and the ones below it up
        /// to AsignaEmpresa never reconnect, and they separate the type name from the text with two
        /// spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try { return com.BuscarFechaServidor(); }
            catch (FaultException exc) { throw new COMException(exc.Message); }
            catch (CommunicationException exc) { throw new COMException(exc.GetType().FullName + "  " + Message); }
            catch (TimeoutException exc) { throw new COMException(exc.GetType().FullName + "  " + Message); }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + "  " + exc.Message); }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try { com.ActualizarSalidas(pStCodProg); }
            catch (FaultException exc) { throw new COMException(exc.Message); }
            catch (CommunicationException exc) { throw new COMException(exc.GetType().FullName + "  " + Message); }
            catch (TimeoutException exc) { throw new COMException(exc.GetType().FullName + "  " + Message); }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + "  " + exc.Message); }
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The cast is inside the try, so any other type is
        /// reported as a COMException. pDataOUT receives the array the service returns.
        /// </summary>
        public void BuscarPathProgramaArreglo(
            object pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] input_data = (object[])(pArrPrograma);
                object[] output_data;	// corresponde al parametro OUT	   
                com.BuscarPathProgramaArreglo(input_data, pStParams, pStTipUsua, pStCodUsua, out output_data);
               pDataOUT = output_data;
           }
            catch (FaultException exc) { throw new COMException(exc.Message); }
            catch (CommunicationException exc) { throw new COMException(exc.GetType().FullName + "  " + Message); }
            catch (TimeoutException exc) { throw new COMException(exc.GetType().FullName + "  " + Message); }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + "  " + exc.Message); }
        }

        /// <summary>
        /// The cast of pDataIN is inside the try, so a value that is not an array comes back as a
        /// COMException, as it does in AsignaEmpresa below.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try { object[] input_data = (object[])pDataIN; return com.GenerarRMT(input_data); }
            catch (FaultException exc) { throw new COMException(exc.Message); }
            catch (CommunicationException exc) { throw new COMException(exc.GetType().FullName + "  " + Message); }
            catch (TimeoutException exc) { throw new COMException(exc.GetType().FullName + "  " + Message); }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + "  " + exc.Message); }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try { object[] input_data = (object[])pDataIN; com.AsignaEmpresa(input_data); }
            catch (FaultException exc) { throw new COMException(exc.Message); }
            catch (CommunicationException exc) { throw new COMException(exc.GetType().FullName + "  " + Message); }
            catch (TimeoutException exc) { throw new COMException(exc.GetType().FullName + "  " + Message); }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + "  " + exc.Message); }
        }

        /// <summary>
        /// This is the only method outside the provider calls that reconnects after both a lost
        /// channel and a timeout. It runs the SQL again once after a lost channel only, because
        /// after a timeout the server may already have run it.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // input_data belongs to this block, so the reconnect path below casts pDataIN
                // again before it repeats the call.
                object[] input_data = (object[])pDataIN;
                object[] output_data; // corresponde al parametro OUT 
                int resultado = com.EjecutarSQL(input_data, out output_data, out pStError);
pDataOUT = output_data;
      return resultado; 
                }
            catch (FaultException exc) { throw new COMException(exc.Message); }
            catch (CommunicationException) { InicializaServer(); object[] input_data = (object[])pDataIN; object[] output_data; int resultado = com.EjecutarSQL(input_data, out output_data, out pStError); pDataOUT = output_data; return resultado; }
            catch (TimeoutException exc) { InicializaServer(); throw new COMException(exc.GetType().FullName + "  " + Message); }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + "  " + exc.Message); }
        }

       /// <summary>
       /// A faulted channel is aborted rather than closed, because Close on a faulted WCF channel
       /// throws. Any other channel is closed normally. Nothing happens if Set_Appserver was never
       /// called.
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
