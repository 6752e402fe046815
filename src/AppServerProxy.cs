/*
 * Forwards calls from COM clients to a session-based WCF service through the channel held in
 * `com`, turning variant-style `object` arguments into the `object[]` shapes the service contract
 * expects. Each call maps failures to `COMException`. Some calls answer a lost connection or a
 * timeout by rebuilding the channel and retrying once. `Set_Appserver` must run first, because
 * every call goes through the channel it creates. A rebuild also replays the host, port and login
 * input saved by earlier `Set_Appserver` and `ProgramLogin` calls, so a reconnect before any login
 * replays a null login input. `Dispose` closes the channel, or aborts it when closing is not
 * possible.
 */
namespace RemoteDataAccess
{
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using KactusDiscovery;
    using RemoteDataAccess.ServiceReference;
    using Midas;
    
    /// <summary>
    /// COM-visible contract whose fixed GUID identifies it to COM clients; data parameters are
    /// typed `object` so that variants and variant arrays can be passed, and the implementation
    /// casts them to `object[]` itself.
    /// </summary>
    [Guid("6D521BBC-5405-4D2B-98C3-6EF889093063")]
    [ComVisible(true)]
    public interface IAppServerProxy
    {
		/// <summary>
		/// Must be called before any other member, since every member uses the channel this call
		/// builds; it may be called again to switch servers.
		/// </summary>
		void Set_Appserver(string host, string port);
		
		/// <summary>
		/// The implementation keeps `p_data_in` for later automatic re-logins; a return of 1 is the
		/// value the reconnect path treats as a failed login.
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
    
    /// <summary>
    /// AutoDual exposes the public members of the class both by dispatch and by vtable, and the
    /// ProgId lets late-bound clients create the object by name.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8A98189B-E8A3-4E01-8F7B-5D853D59EE07")]
    [ProgId("KNmRtcvcBD.KNmRtcvc")]
    public class AppServerProxy : IAppServerProxy, IDisposable, IAppServer
    {
        /// <summary>
        /// Fixed inactivity notice appended after the exception type name when a timeout, or in
        /// some methods a lost connection, is reported without a retry; server faults and other
        /// errors use their own message instead.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Passes the delta to the service, reconnecting and retrying once on both a lost
        /// connection and a timeout; `ErrorCount` and `OwnerData` come back from whichever call
        /// succeeds.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // `FaultException` derives from `CommunicationException`, so its handler must come
            // before the reconnect handler; otherwise server-side faults would trigger a needless
            // reconnect and retry.
            try
            {
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    // A null result is returned as `DBNull.Value`, which marshals to COM as a null
                    // variant rather than an empty one.
                    return DBNull.Value;
                }
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The retry runs inside the catch block, so an exception from `InicializaServer`
                // or from the second call is not handled by this try and leaves the method as
                // thrown, not wrapped in `COMException`.
                this.InicializaServer();
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (System.TimeoutException)
            {
                this.InicializaServer();
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any other error is wrapped with its type name prepended and no separator, e.g.
                // calling before `Set_Appserver` gives a `NullReferenceException` and the text
                // "System.NullReferenceException" followed by its message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalises the command text and parameters into the array form the contract needs, then
        /// fetches records, reconnecting and retrying once on a lost connection or a timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A `DBNull` parameter becomes "" and is then wrapped below, so the service receives
            // `{ "" }`.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] ArrParams;
            // An array is passed through as is; any single value is wrapped, e.g. `Params = 5` is
            // sent as `{ 5 }`.
            if (Params is object[])
            {
                ArrParams = (object[])Params;
            }
            else
            {
                ArrParams = new object[1];
                ArrParams[0] = Params;
            }
               
            try
            {
                 object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrParams, ref OwnerData);
                 // After a successful call the caller's `Params` is set to "", so whatever the
                 // service returns in `ArrParams` is not handed back.
                 Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                 object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrParams, ref OwnerData);
                 Params = "";
                 return result;
            }
            catch (System.TimeoutException)
            {
                this.InicializaServer();
                 object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrParams, ref OwnerData);
                 Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards a data request and retries once only on a lost connection; a timeout is
        /// reported with the inactivity notice instead.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] ArrData;
            // This cast runs before the try, so a non-array value raises `InvalidCastException`
            // unwrapped; a null `Data` is not `DBNull` and is passed on as a null array.
            if (!(Data is DBNull))
            {
                ArrData = (object[])Data;
            }
            else
            {
                ArrData = new object[1];
                ArrData[0] = "";
            }
                           
            try
            {
                return this.com.AS_DataRequest(ProviderName, ArrData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_DataRequest(ProviderName, ArrData);
            }
            catch (System.TimeoutException ex)
            {
                // Type name and inactivity notice are joined with no separator, e.g.
                // "System.TimeoutException" directly followed by the notice text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same reconnect-once-on-connection-loss pattern as `AS_DataRequest`, with no arguments to
        /// prepare.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// `OwnerData` is passed by reference, so the value returned by the successful call, first
        /// or retried, is what the caller sees.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row and request type are passed through unchanged; the error handling matches
        /// `AS_GetParams`.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        /// <summary>
        /// Unlike the other provider calls, a lost connection here is not retried and is reported
        /// only with its own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

		/// <summary>
		/// Logs in on the current channel; connection failures and timeouts are returned as the
		/// error text with result 0 instead of being thrown.
		/// </summary>
		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
		    try
		    {
				// Saved before the call so that `InicializaServer` can repeat this login on a new
				// channel; it is kept even if the login fails.
				this.g_data_in = p_data_in;
				// Casting inside the try means a non-array input surfaces as a `COMException`
				// through the final handler.
				object[] _in = (object[])p_data_in;
				object[] _out;
				int intReturn = this.com.ProgramLogin(_in, out _out, out p_txtError);
				p_data_out = _out;
				return intReturn;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The output is set to the boxed integer 0, not an array, and because 0 differs
                // from 1 a caller such as `InicializaServer` does not treat this as a failed
                // login.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

		/// <summary>
		/// Sends a generic request; a `DBNull` input is sent as `{ "" }`, and neither a lost
		/// connection nor a timeout is retried.
		/// </summary>
		public int Generic(object pDataIN, out object pDataOUT)
        {
			object[] _in;
			
			// This conversion sits outside the try, so a non-array, non-`DBNull` input raises
			// `InvalidCastException` unwrapped.
			if (pDataIN is DBNull)
			{
				_in = new object[1];
				_in[0] = "";
			}
			else
			{
				_in = (object[])pDataIN;
			}
			
		    try
		    {
			    object[] _out;
			    int intReturn =  this.com.Generic(_in, out _out);
			    pDataOUT = _out;
			    return intReturn;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A lost connection is reported with the same inactivity notice as a timeout, so
                // callers cannot tell the two apart by text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
             }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
		}

		/// <summary>
		/// From here on, except for server faults, the messages put two spaces between the
		/// exception type name and the text.
		/// </summary>
		public DateTime BuscarFechaServidor()
        {
		    try
		    {
				return this.com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
		}

		public void ActualizarSalidas(string pStCodProg)
        {
		    try
		    {
			    this.com.ActualizarSalidas(pStCodProg);
            }      
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
		}

		/// <summary>
		/// The program array cast is inside the try, so a wrong input type is reported as a
		/// `COMException` naming `InvalidCastException`.
		/// </summary>
		public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
		    try
		    {
			    object[] _in = (object[])pArrPrograma;
			    object[] _out;
			    this.com.BuscarPathProgramaArreglo(_in, pStParams, pStTipUsua, pStCodUsua, out _out);
			    pDataOUT = _out;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }       
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
		}

		/// <summary>
		/// No retry; the integer result of the service is returned as is.
		/// </summary>
		public int GenerarRMT(object pDataIN)
        {
		    try
		    {
			    object[] _in = (object[])pDataIN;
			    return this.com.GenerarRMT(_in);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
		}

		public void AsignaEmpresa(object pDataIN)
        {
		    try
		    {
				object[] _in = (object[])pDataIN;
				this.com.AsignaEmpresa(_in);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
		}

		/// <summary>
		/// Executes SQL through the service and, like `AS_ApplyUpdates`, reconnects and retries
		/// once on a lost connection or a timeout.
		/// </summary>
		public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
		    try
		    {
				object[] _in = (object[])pDataIN;
				object[] _out;
				int intReturn = this.com.EjecutarSQL(_in, out _out, out pStError);
				pDataOUT = _out;
				return intReturn;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
				// The input is cast again because the variables of the try block are out of scope
				// in this handler.
				object[] _in = (object[])pDataIN;
				object[] _out;
				int intReturn = this.com.EjecutarSQL(_in, out _out, out pStError);
				pDataOUT = _out;
				return intReturn;
            }
            catch (System.TimeoutException)
            {
                this.InicializaServer();
				object[] _in = (object[])pDataIN;
				object[] _out;
				int intReturn = this.com.EjecutarSQL(_in, out _out, out pStError);
				pDataOUT = _out;
				return intReturn;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
		}

        /// <summary>
        /// Rebuilds the channel with the saved host and port, then repeats the saved login; the
        /// contract requires a session, so the new channel starts a fresh one that needs this login
        /// before the retried call.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(this.g_host, this.g_port);
            // Only a result of 1 counts as a failed login; the login output and error text are
            // kept in the fields, and the error text becomes the exception message.
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(this.g_Txterror);
            }
        }

        /// <summary>
        /// The arguments are kept so that InicializaServer can build a new channel with the same
        /// settings. The previous channel is aborted before it is replaced.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            // The old channel is aborted rather than closed, because this path runs after
            // communication failures, when a graceful close may not succeed.
            if (this.com != null)
            {
                ((IClientChannel)this.com).Abort();
            }
            this.g_host = host;
            this.g_port = port;
            // The channel object is both the service contract and an `IClientChannel`, which is
            // why `Dispose` and this method can cast `com` to it.
            this.com = new ServiceWrapper<IAppServerService>(host, port).Channel;
        }

        /// <summary>
        /// Current channel; null until the first `Set_Appserver` call, and replaced on every
        /// reconnect.
        /// </summary>
        private RemoteDataAccess.ServiceReference.IAppServerService com;
        /// <summary>
        /// Login input from the last `ProgramLogin` call, replayed by `InicializaServer`.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Receives the login output when `InicializaServer` repeats the login; nothing else reads
        /// it.
        /// </summary>
        private Object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the exception message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Host from the last `Set_Appserver` call, reused to rebuild the channel.
        /// </summary>
        private string g_host;
        /// <summary>
        /// Port from the last `Set_Appserver` call, reused with the host.
        /// </summary>
        private string g_port;

        /// <summary>
        /// This handler is empty and is not attached.
        /// </summary>
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shuts down the current channel; nothing happens if `Set_Appserver` was never called.
        /// </summary>
        public void Dispose()
        {
            if (this.com == null)
            {
                return;
            }
            IClientChannel channel = (IClientChannel)this.com;
            // A faulted channel cannot be closed gracefully, so it is aborted straight away.
            if (channel.State == CommunicationState.Faulted)
            {
                channel.Abort();
                return;
            }
            // Close throws when the server cannot be reached, and the channel is aborted then.
            try
            {
                channel.Close();
            }
            catch (CommunicationException)
            {
                channel.Abort();
            }
            catch (TimeoutException)
            {
                channel.Abort();
            }
        }
	}
}
