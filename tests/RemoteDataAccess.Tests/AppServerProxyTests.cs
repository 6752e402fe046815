namespace RemoteDataAccess.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using AppServer;
    using Xunit;

    /// <summary>
    /// Drives a real AppServerProxy, as a COM client does, against the stand-in service hosted
    /// in-process on a loopback port of each test's own.
    /// </summary>
    public class AppServerProxyTests : IDisposable
    {
        /// <summary>
        /// Kept so that RestartHost can reopen on the same port the proxy already points at.
        /// </summary>
        private readonly int port;
        private readonly AppServerProxy proxy = new AppServerProxy();
        private ServiceHost host;
        /// <summary>
        /// Passed by ref into every provider call and starts as null.
        /// </summary>
        private object ownerData;

        public AppServerProxyTests()
        {
            // Binding to port 0 makes the OS pick a free port. The listener is stopped at once so
            // the host can take that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            this.host = AppServerService.Open(this.port);
            this.proxy.Set_Appserver("localhost", this.port.ToString());
        }

        public void Dispose()
        {
            // Abort drops the host without waiting for open sessions to end.
            this.host.Abort();
        }

        private int Login(string user, out object dataOut, out string error)
        {
            return this.proxy.ProgramLogin(new object[] { user, "secret" }, out dataOut, out error);
        }

        private void RestartHost()
        {
            this.host.Close();
            this.host = AppServerService.Open(this.port);
        }

        [Fact]
        public void ProgramLogin_ReturnsUserOrErrorText()
        {
            object dataOut;
            string error;
            Assert.Equal(0, this.Login("ana", out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal(1, this.Login("", out dataOut, out error));
            Assert.Equal("ProgramLogin: no user given", error);
        }

        [Fact]
        public void ApplyUpdatesThenGetRecords_ReturnsTheRows()
        {
            int errorCount, recsOut;
            object parameters = DBNull.Value;
            Assert.Equal(DBNull.Value, this.proxy.AS_ApplyUpdates("Rows", new object[] { 1, "Ana" }, 0, out errorCount, ref this.ownerData));
            this.proxy.AS_ApplyUpdates("Rows", new object[] { 2, "Luis" }, 0, out errorCount, ref this.ownerData);

            object records = this.proxy.AS_GetRecords("Rows", -1, out recsOut, 0, null, ref parameters, ref this.ownerData);
            // Count -1 returns every row, in the order it was applied.
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, records);
            Assert.Equal(2, recsOut);
            // Params that went out as DBNull.Value read back as an empty string after the call.
            Assert.Equal("", parameters);
            // The names come back as one comma-joined string. Contains is used because other
            // tests' providers may be listed too.
            Assert.Contains("Rows", ((string)this.proxy.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void OtherProviderCalls_ComeBackWithWhatWasSent()
        {
            object parameters = new object[] { "a", 1 };
            this.proxy.AS_Execute("Execute", "UPDATE", ref parameters, ref this.ownerData);
            // AS_GetParams returns what AS_Execute stored for the same provider name.
            Assert.Equal(parameters, this.proxy.AS_GetParams("Execute", ref this.ownerData));
            Assert.Equal(new object[] { "x" }, this.proxy.AS_DataRequest("Execute", new object[] { "x" }));
            Assert.Equal(new object[] { "r" }, this.proxy.AS_RowRequest("Execute", new object[] { "r" }, 0, ref this.ownerData));
        }

        [Fact]
        public void CustomCalls_Work()
        {
            object dataOut;
            string error;
            // Generic returns the element count and echoes the array back.
            Assert.Equal(2, this.proxy.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
            // The host runs in this process on the same clock, so one minute on either side is
            // enough.
            Assert.InRange(this.proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            this.proxy.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "", "U", "ana", out dataOut);
            Assert.Equal(new object[] { "programs/P1.exe", "programs/P2.exe" }, dataOut);
            Assert.Equal(3, this.proxy.GenerarRMT(new object[] { 1, 2, 3 }));
            Assert.Equal(0, this.proxy.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            Assert.Equal(1, this.proxy.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("EjecutarSQL: empty statement", error);
            // These two calls return nothing; the test only checks that they do not throw.
            this.proxy.ActualizarSalidas("P1");
            this.proxy.AsignaEmpresa(new object[] { "01" });
        }

        [Fact]
        public void ServiceFault_ReachesCallerWithItsMessageOnly()
        {
            int recsOut;
            object parameters = DBNull.Value;
            // A FaultException thrown by the service reaches the caller as a COMException. Its
            // Message holds only the fault's own text.
            COMException ex = Assert.Throws<COMException>(() => this.proxy.AS_GetRecords("", -1, out recsOut, 0, null, ref parameters, ref this.ownerData));
            Assert.Equal("AS_GetRecords: no provider name given", ex.Message);
        }

        [Fact]
        public void LostConnection_ReconnectsAndLogsInAgainWhereTheCallRetries()
        {
            object dataOut, parameters = DBNull.Value;
            string error;
            int recsOut, errorCount;
            this.Login("ana", out dataOut, out error);
            this.proxy.AS_ApplyUpdates("Retry", new object[] { 1 }, 0, out errorCount, ref this.ownerData);

            this.RestartHost();
            // After a restart, AS_GetRecords still returns the row stored before it, because the
            // proxy reconnects and retries.
            Assert.Equal(new object[] { new object[] { 1 } }, this.proxy.AS_GetRecords("Retry", -1, out recsOut, 0, null, ref parameters, ref this.ownerData));
            this.RestartHost();
            // EjecutarSQL likewise succeeds after the restart.
            Assert.Equal(0, this.proxy.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            this.RestartHost();
            // Generic does not retry, so a lost connection surfaces as a COMException.
            Assert.Throws<COMException>(() => this.proxy.Generic(new object[] { 1 }, out dataOut));

            // Points the proxy at the host again and logs in, so the next login has a session to
            // lose.
            this.proxy.Set_Appserver("localhost", this.port.ToString());
            this.Login("ana", out dataOut, out error);
            // With the host closed for good, ProgramLogin reports the failure by returning 0 with
            // dataOut set to 0 and error text, rather than throwing.
            this.host.Close();
            Assert.Equal(0, this.Login("ana", out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void Dispose_ClosesTheChannelOnlyOnceConnected()
        {
            // Disposing a proxy that never connected must not throw.
            new AppServerProxy().Dispose();
            // A call is made first so that a channel exists to be closed.
            this.proxy.BuscarFechaServidor();
            this.proxy.Dispose();
            // The channel is read from the private field "com" through reflection.
            IClientChannel channel = (IClientChannel)typeof(AppServerProxy).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.proxy);
            Assert.Equal(CommunicationState.Closed, channel.State);
        }

        [Fact]
        public void ArgumentsAreWrappedAsTheServiceExpects()
        {
            int recsOut;
            object dataOut;
            // Each pair holds the Params value sent and what AS_GetParams reads back. DBNull.Value
            // becomes { "" }, a scalar 5 becomes { 5 }, and an array passes unchanged.
            foreach (object[] sentAndSeen in new[] { new object[] { DBNull.Value, new object[] { "" } }, new object[] { 5, new object[] { 5 } }, new object[] { new object[] { 1, 2 }, new object[] { 1, 2 } } })
            {
                object parameters = sentAndSeen[0];
                this.proxy.AS_GetRecords("Wrap", -1, out recsOut, 0, null, ref parameters, ref this.ownerData);
                Assert.Equal(sentAndSeen[1], this.proxy.AS_GetParams("Wrap", ref this.ownerData));
            }
            // AS_DataRequest and Generic also turn DBNull.Value into { "" }.
            Assert.Equal(new object[] { "" }, this.proxy.AS_DataRequest("Wrap", DBNull.Value));
            this.proxy.Generic(DBNull.Value, out dataOut);
            Assert.Equal(new object[] { "" }, dataOut);
            // Unlike Params, AS_DataRequest does not wrap a scalar: an int ends in
            // InvalidCastException.
            Assert.Throws<InvalidCastException>(() => this.proxy.AS_DataRequest("Wrap", 5));
        }
    }
}
