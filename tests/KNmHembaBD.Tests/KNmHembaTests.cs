/*
 * Each test gets a new class instance, so each test opens its own AppServer host on a fresh
 * loopback port and points a new KNmHemba at it; Dispose closes both afterwards. Most tests log in
 * first, because the server refuses other calls from a session with no user. They then call one
 * bridge member and compare its result with what the server builds from the call's own arguments
 * and the session's user and company, so every expected value can be traced by hand. RestartServer
 * drops the server-side session under a live bridge, and the SessionRestore and BrokenChannel
 * tests use it to check how the bridge reconnects and what errors it raises.
 */
namespace KNmHembaBD.Tests
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using AppServer;
    using Xunit;

    /// <summary>
    /// Each test opens the stand-in server on a free local port and drives KNmHemba as a COM
    /// client does.
    /// </summary>
    public class KNmHembaTests : IDisposable
    {
        /// <summary>
        /// Open copies these names into the static AppServerService.Providers, so provider-checked
        /// calls accept only "Clientes" and "Facturas"; any other name, such as "Pedidos", faults.
        /// </summary>
        static readonly string[] Providers = { "Clientes", "Facturas" };
        /// <summary>
        /// The port is chosen once per instance and reused by RestartServer, so the bridge's
        /// channel address stays valid across restarts.
        /// </summary>
        readonly int port = FreePort();
        readonly KNmHemba bridge = new KNmHemba();
        ServiceHost host;

        public KNmHembaTests()
        {
            // The host is opened before Set_Appserver because, as the first test shows,
            // Set_Appserver fails when nothing listens on the port.
            host = Program.Open(port, Providers);
            bridge.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            bridge.Dispose();
            host.Close();
        }

        static int FreePort()
        {
            // Port 0 makes the system pick an unused port; the listener is stopped straight away
            // so the host can bind that number.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Any non-empty name and password pass the server's check, so the default gives 0; an
        /// empty password gives 1 and leaves the session's earlier user in place.
        /// </summary>
        int LogIn(string password = "clave")
        {
            object data;
            string error;
            return bridge.ProgramLogin(new object[] { "ana", password }, out data, out error);
        }

        /// <summary>
        /// A new ServiceHost has no sessions, so the user and company held by the old session are
        /// gone and the bridge's existing channel no longer reaches a live session.
        /// </summary>
        void RestartServer()
        {
            host.Close();
            host = Program.Open(port, Providers);
        }

        [Fact]
        public void Set_Appserver_BuildsTheChannelToHostAndPort()
        {
            // A new bridge aimed at a port where nothing listens is expected to throw in
            // Set_Appserver itself, not on a later call.
            Assert.ThrowsAny<Exception>(() => new KNmHemba().Set_Appserver("localhost", FreePort().ToString()));
            Assert.Equal(0, LogIn());
        }

        [Fact]
        public void ProgramLogin_ReturnsTheServersResultDataAndError()
        {
            object data;
            string error;
            // On success the server sets pDataOUT to the one-item array { user } and pStError to
            // "".
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
            Assert.Equal(new object[] { "ana" }, data);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProgramLogin_RefusedReturnsOneWithTheReason()
        {
            object data;
            string error;
            // The empty password fails the server's IsNullOrEmpty check, which returns 1 with this
            // text.
            Assert.Equal(1, bridge.ProgramLogin(new object[] { "ana", "" }, out data, out error));
            Assert.Equal("User and password are required", error);
        }

        [Fact]
        public void Generic_SendsTheItemsAndReturnsTheAnswer()
        {
            LogIn();
            object data;
            // Generic returns the input length, 2, and its data is { user, company } followed by
            // the input; company is null because no company was assigned.
            Assert.Equal(2, bridge.Generic(new object[] { "a", 2 }, out data));
            Assert.Equal(new object[] { "ana", null, "a", 2 }, data);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersClock()
        {
            LogIn();
            // The host runs in this process on this machine, so its clock should be within a
            // minute of the test's.
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RecordsTheExitOnTheServer()
        {
            LogIn();
            // The server writes the exit line with Console.WriteLine in this same process, so
            // redirecting Console.Out captures it; the finally block puts the real writer back
            // even if the call throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                bridge.ActualizarSalidas("NM001");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Exit of ana from NM001", output.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsOnePathAProgram()
        {
            LogIn();
            object paths;
            // The server answers with pStParams + "/" + code for each program, in order.
            bridge.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "C:/kactus", "A", "ana", out paths);
            Assert.Equal(new object[] { "C:/kactus/NM001", "C:/kactus/NM002" }, paths);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServersCount()
        {
            LogIn();
            Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_SetsTheSessionsCompany()
        {
            LogIn();
            // Generic with no input returns only { user, company }, so the second item shows the
            // company that AsignaEmpresa stored.
            bridge.AsignaEmpresa(new object[] { "ACME" });
            object data;
            bridge.Generic(new object[0], out data);
            Assert.Equal(new object[] { "ana", "ACME" }, data);
        }

        [Fact]
        public void EjecutarSQL_ReturnsResultDataAndError()
        {
            LogIn();
            bridge.AsignaEmpresa(new object[] { "ACME" });
            object data;
            string error;
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
            // The server answers { company, statement }, so "ACME" confirms that the company
            // assignment carries over.
            Assert.Equal(new object[] { "ACME", "SELECT 1" }, data);
            Assert.Equal("", error);
        }

        [Fact]
        public void AS_GetRecords_SendsCommandAndParams()
        {
            LogIn();
            int recsOut;
            object parameters = new object[] { 1, "x" };
            object ownerData = null;
            // The server returns { provider, command } followed by the params: { "Clientes",
            // "SELECT *", 1, "x" }, and RecsOut is that length, 4.
            object records = bridge.AS_GetRecords("Clientes", -1, out recsOut, 0, "SELECT *", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "Clientes", "SELECT *", 1, "x" }, records);
            Assert.Equal(4, recsOut);
        }

        [Fact]
        public void AS_GetRecords_WrapsASingleParamsValueAndResetsParams()
        {
            LogIn();
            int recsOut;
            object ownerData = null;
            object parameters = 5;
            // A single value 5 is expected to arrive as the one-item array { 5 }, a null
            // CommandText to arrive as "", and parameters to be "" after the call.
            Assert.Equal(new object[] { "Clientes", "", 5 }, bridge.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal("", parameters);
            parameters = DBNull.Value;
            // DBNull params are expected to go as the one-item array { "" }, giving { "Clientes",
            // "", "" }.
            Assert.Equal(new object[] { "Clientes", "", "" }, bridge.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData));
        }

        [Fact]
        public void AS_ApplyUpdates_ReturnsTheRefusedChanges()
        {
            LogIn();
            int errorCount;
            object ownerData = null;
            // The server refuses every change that is not a non-empty string, so of { "alta", "" }
            // only "" comes back, and ErrorCount is 1.
            Assert.Equal(new object[] { "" }, bridge.AS_ApplyUpdates("Clientes", new object[] { "alta", "" }, -1, out errorCount, ref ownerData));
            Assert.Equal(1, errorCount);
        }

        [Fact]
        public void AS_ApplyUpdates_NullResultBecomesDBNull()
        {
            LogIn();
            int errorCount;
            object ownerData = null;
            // With nothing refused the server returns null, which the bridge is expected to hand
            // back as DBNull.Value.
            Assert.Same(DBNull.Value, bridge.AS_ApplyUpdates("Clientes", new object[] { "alta" }, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
        }

        [Fact]
        public void AS_DataRequest_SendsTheData()
        {
            LogIn();
            Assert.Equal(new object[] { "Clientes", "x" }, bridge.AS_DataRequest("Clientes", new object[] { "x" }));
        }

        [Fact]
        public void DBNullInput_IsSentAsOneEmptyItem()
        {
            LogIn();
            // DBNull is expected to be sent as { "" }: AS_DataRequest answers { "Clientes", "" },
            // and Generic returns length 1 with data { "ana", null, "" }.
            Assert.Equal(new object[] { "Clientes", "" }, bridge.AS_DataRequest("Clientes", DBNull.Value));
            object data;
            Assert.Equal(1, bridge.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "ana", null, "" }, data);
        }

        [Fact]
        public void AS_GetProviderNames_ReturnsTheServersProviders()
        {
            LogIn();
            Assert.Equal(Providers, bridge.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_SendsProviderAndOwnerData()
        {
            LogIn();
            object ownerData = "o";
            // The server echoes OwnerData after the provider name.
            Assert.Equal(new object[] { "Facturas", "o" }, bridge.AS_GetParams("Facturas", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest_SendsTheRow()
        {
            LogIn();
            object ownerData = null;
            Assert.Equal(new object[] { "Clientes", "fila", 2 }, bridge.AS_RowRequest("Clientes", "fila", 2, ref ownerData));
        }

        [Fact]
        public void AS_Execute_ReturnsTheServersParams()
        {
            LogIn();
            object parameters = null;
            object ownerData = null;
            bridge.AS_Execute("Clientes", "UPDATE x", ref parameters, ref ownerData);
            // The server overwrites the by-ref Params with { provider, command }, and the test
            // expects that value back through the ref argument.
            Assert.Equal(new object[] { "Clientes", "UPDATE x" }, parameters);
        }

        /// <summary>
        /// Under Mono a call on a channel whose server restarted fails with a TimeoutException.
        /// </summary>
        [Fact]
        public void SessionRestore_AS_GetRecordsIsResentEjecutarSQLAndAS_ApplyUpdatesAreNotOnTimeout()
        {
            // Expected: AS_GetRecords succeeds on its first try after a restart; EjecutarSQL and
            // AS_ApplyUpdates each fail once with a COMException, then succeed on the next call.
            LogIn();
            RestartServer();
            int recsOut;
            object parameters = new object[0];
            object ownerData = null;
            Assert.Equal(new object[] { "Clientes", "SELECT *" }, bridge.AS_GetRecords("Clientes", -1, out recsOut, 0, "SELECT *", ref parameters, ref ownerData));
            RestartServer();
            object data;
            string error;
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error)).Message);
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
            // The call succeeds, so the new session has a user again; company is null because this
            // test never assigned one.
            Assert.Equal(new object[] { null, "SELECT 1" }, data);
            RestartServer();
            int errorCount;
            Assert.Throws<COMException>(() => bridge.AS_ApplyUpdates("Clientes", new object[] { "alta" }, -1, out errorCount, ref ownerData));
            Assert.Same(DBNull.Value, bridge.AS_ApplyUpdates("Clientes", new object[] { "alta" }, -1, out errorCount, ref ownerData));
        }

        [Fact]
        public void SessionRestore_RefusedReloginThrowsTheRefusal()
        {
            LogIn();
            // The refused second login gives 1; the test expects this refusal to come back as the
            // exception when the bridge logs in again after the restart.
            LogIn("");
            RestartServer();
            object data;
            string error;
            COMException ex = Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
            Assert.Equal("User and password are required", ex.Message);
        }

        [Fact]
        public void BrokenChannel_ProgramLoginReturnsZeroWithTheMessage()
        {
            LogIn();
            RestartServer();
            object data;
            string error;
            // After a restart, ProgramLogin is expected to return 0 with data 0 and a non-empty
            // error message, not the server's normal { user } result.
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
            Assert.Equal(0, data);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void BrokenChannel_GenericReportsInactivity()
        {
            LogIn();
            RestartServer();
            object data;
            // Unlike the calls that are retried, Generic is expected to fail on a broken channel
            // with the inactivity message.
            COMException ex = Assert.Throws<COMException>(() => bridge.Generic(new object[0], out data));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
        }

        [Fact]
        public void Errors_FaultsGiveTheirTextOtherFailuresTheTypeName()
        {
            LogIn();
            int recsOut;
            object parameters = "";
            object ownerData = null;
            // A FaultException's text is expected to become the COMException message exactly.
            Assert.Equal("Provider Pedidos is not served", Assert.Throws<COMException>(() => bridge.AS_GetRecords("Pedidos", -1, out recsOut, 0, "", ref parameters, ref ownerData)).Message);
            Assert.Equal("The program code is empty", Assert.Throws<COMException>(() => bridge.ActualizarSalidas("")).Message);
            object paths;
            // Passing a single string where an array of programs is expected gives an
            // InvalidCastException, which the test expects at the start of the message under its
            // full type name.
            Assert.StartsWith("System.InvalidCastException", Assert.Throws<COMException>(() => bridge.BuscarPathProgramaArreglo("NM001", "", "A", "ana", out paths)).Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            LogIn();
            bridge.Dispose();
            // After Dispose, even a call that the server would answer is expected to fail with a
            // COMException.
            Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
        }
    }
}
