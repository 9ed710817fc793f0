/*
 * xUnit makes a new instance for each test, so each test gets its own host on a fresh port and its
 * own captured console, and Dispose undoes both. Tests log in through Login, then compare the echo
 * line that a call returns, or the lines collected in served, with what they passed. This shows
 * how KAcPlanH converts null, DBNull, scalars and ref arguments. Late and Broken build the two
 * failure cases: a reply that comes after the caller's timeout, and a session lost when the host
 * restarts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace KAcPlanHBD.Tests
{
    /// <summary>
    /// Drives a real KAcPlanH, as a COM caller would, against the stand-in application server
    /// hosted in this process on a free localhost port. What the server received is read from
    /// the line that it prints for each call. Under Mono a channel connects when it is created,
    /// and the host serves no other connection until that one sends, so each test creates its
    /// callers only where it uses them.
    /// </summary>
    public class KAcPlanHTests : IDisposable
    {
        /// <summary>
        /// Text that failing calls are expected to carry in their COMException message, both when a
        /// reply times out and when a lost session is not retried.
        /// </summary>
        private const string Inactivity = "El tiempo de inactividad ha sido superado";
        /// <summary>
        /// The only provider names the server accepts; any other name gives the fault checked in
        /// ServerFaultReachesCallerWithItsText.
        /// </summary>
        private static readonly string[] Providers = { "Clientes", "Pedidos" };
        private readonly string port;
        private readonly TextWriter console = Console.Out;
        private readonly Delay served = new Delay();
        /// <summary>
        /// Every caller made by Connect, kept so that Dispose closes each one even when an
        /// assertion fails midway; a caller that a test disposes itself is disposed again there.
        /// </summary>
        private readonly List<KAcPlanH> callers = new List<KAcPlanH>();
        /// <summary>
        /// Not readonly, because Broken swaps in a new host on the same port.
        /// </summary>
        private ServiceHost host;

        public KAcPlanHTests()
        {
            // Port 0 lets the system pick a free port, and the listener stops at once so that the
            // host can bind that number.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            host = AppServer.Program.Open(port, Providers);
            // From here on, each line the server prints lands in served.
            Console.SetOut(served);
        }

        public void Dispose()
        {
            Console.SetOut(console);
            callers.ForEach(caller => caller.Dispose());
            host.Close();
        }

        private KAcPlanH Connect()
        {
            KAcPlanH caller = new KAcPlanH();
            caller.Set_Appserver("localhost", port);
            callers.Add(caller);
            return caller;
        }

        private static void Login(KAcPlanH caller)
        {
            object dataOut;
            string error;
            // Any non-empty first element logs the session in with 0.
            Assert.Equal(0, caller.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        }

        /// <summary>The server's console: it holds back the line of Operation's next call, and so its reply.</summary>
        private class Delay : StringWriter
        {
            /// <summary>
            /// Prefix of the server line to hold back; null means no delay. It is cleared before
            /// the sleep, so only one call is slowed.
            /// </summary>
            public string Operation;

            public override void WriteLine(string value)
            {
                base.WriteLine(value);
                if (Operation != null && value.StartsWith(Operation))
                {
                    Operation = null;
                    // The line is already written, so the log shows that the call ran. The server
                    // prints inside the operation before returning, so this 2000 ms sleep holds
                    // back the reply, and with Late's 1 s timeout the caller gives up first.
                    Thread.Sleep(2000);
                }
            }
        }

        /// <summary>The caller's next call of operation runs on the server, but its reply comes after the caller's timeout.</summary>
        private void Late(KAcPlanH caller, string operation)
        {
            // Reads KAcPlanH's private field named com by reflection; if that field is renamed,
            // GetField yields null and this line throws NullReferenceException.
            object channel = typeof(KAcPlanH).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(caller);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromSeconds(1);
            // Arms served so that the next line starting with operation waits 2 s, one second past
            // the shortened timeout.
            served.Operation = operation;
        }

        /// <summary>A logged-in caller whose session the server has lost: the host restarted.</summary>
        private KAcPlanH Broken()
        {
            KAcPlanH caller = Connect();
            Login(caller);
            // The login ran on the first host. Closing that host drops the session, and the
            // reopened host on the same port has no user for this caller.
            host.Close();
            host = AppServer.Program.Open(port, Providers);
            return caller;
        }

        [Fact]
        public void ConnectAndLogIn()
        {
            KAcPlanH server = Connect();
            object dataOut;
            string error;
            // An empty user is refused with 1 and the server's text. A real user returns 0, and
            // dataOut arrives as the server's array of user and time.
            Assert.Equal(1, server.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Usuario vacio: indique el usuario", error);

            Assert.Equal(0, server.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            object[] data = (object[])dataOut;
            Assert.Equal("ana", data[0]);
            Assert.IsType<DateTime>(data[1]);
            Assert.Equal("", error);
        }

        [Fact]
        public void ReadRecords()
        {
            KAcPlanH server = Connect();
            Login(server);
            int recsOut;
            object owner = "od";
            object parms = new object[] { 1, "a" };
            // The reply is the server's echo line, so it shows each argument as received.
            // Afterwards parms is expected to read "" even though the server leaves Params
            // unchanged.
            Assert.Equal("AS_GetRecords 'Clientes' 5 0 'SELECT 1' [1,'a'] 'od'",
                server.AS_GetRecords("Clientes", 5, out recsOut, 0, "SELECT 1", ref parms, ref owner));
            Assert.Equal(5, recsOut);
            Assert.Equal("", parms);

            // A scalar 7 is expected to arrive wrapped as [7].
            parms = 7;
            Assert.Equal("AS_GetRecords 'Clientes' 1 0 'SELECT 1' [7] 'od'",
                server.AS_GetRecords("Clientes", 1, out recsOut, 0, "SELECT 1", ref parms, ref owner));
            parms = DBNull.Value;
            // DBNull parameters arrive as [''] and a null command text as '', and parms again
            // comes back as "".
            Assert.Equal("AS_GetRecords 'Clientes' 1 0 '' [''] 'od'",
                server.AS_GetRecords("Clientes", 1, out recsOut, 0, null, ref parms, ref owner));
            Assert.Equal("", parms);
        }

        [Fact]
        public void ApplyUpdates()
        {
            KAcPlanH server = Connect();
            Login(server);
            int errorCount;
            object owner = "od";
            // The server returns Delta and sets ErrorCount to MaxErrors, so "delta" and 3 prove
            // that both crossed; OwnerData comes back as sent.
            Assert.Equal("delta", server.AS_ApplyUpdates("Clientes", "delta", 3, out errorCount, ref owner));
            Assert.Equal(3, errorCount);
            Assert.Equal("od", owner);
            Assert.Contains("AS_ApplyUpdates 'Clientes' 'delta' 3 'od'", served.ToString());

            // A null delta is expected back as DBNull.Value.
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("Clientes", null, 0, out errorCount, ref owner));
        }

        [Fact]
        public void ProviderRequests()
        {
            KAcPlanH server = Connect();
            Login(server);
            object owner = "od";
            Assert.Equal("Clientes,Pedidos", server.AS_GetProviderNames());
            Assert.Equal("AS_GetParams 'Pedidos' 'od'", server.AS_GetParams("Pedidos", ref owner));
            // DBNull data arrives as [''], a one-element array holding an empty string.
            Assert.Equal("AS_DataRequest 'Clientes' ['']", server.AS_DataRequest("Clientes", DBNull.Value));
            Assert.Equal("AS_DataRequest 'Clientes' [1,'b']", server.AS_DataRequest("Clientes", new object[] { 1, "b" }));
            Assert.Equal("AS_RowRequest 'Clientes' 'row' 2 'od'", server.AS_RowRequest("Clientes", "row", 2, ref owner));

            object parms = 4;
            server.AS_Execute("Pedidos", "DELETE", ref parms, ref owner);
            // The server writes its echo line into Params, so AS_Execute's result is read from
            // parms.
            Assert.Equal("AS_Execute 'Pedidos' 'DELETE' 4 'od'", parms);
        }

        [Fact]
        public void CustomCalls()
        {
            KAcPlanH server = Connect();
            Login(server);
            object dataOut;
            string error;
            // DBNull input reaches Generic as [''], so the count is 1 and dataOut is { "" }.
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            server.ActualizarSalidas("P01");
            server.BuscarPathProgramaArreglo(new object[] { "P01", "P02" }, "x=1", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "BuscarPathProgramaArreglo ['P01','P02'] 'x=1' 'A' 'ana'" }, dataOut);
            Assert.Equal(2, server.GenerarRMT(new object[] { "2026", 12 }));
            server.AsignaEmpresa(new object[] { "E01" });
            Assert.Equal(2, server.EjecutarSQL(new object[] { "UPDATE t", 5 }, out dataOut, out error));
            Assert.Equal(new object[] { "UPDATE t", 5 }, dataOut);
            Assert.Equal("", error);
            Assert.Equal(1, server.GenerarHistorico(new object[] { "H" }, out dataOut, out error));
            Assert.Equal(new object[] { "H" }, dataOut);
            Assert.Equal(1, server.Progreso(new object[] { 50 }, out dataOut, out error));
            Assert.Equal(new object[] { 50 }, dataOut);

            // Void calls return nothing, so what they sent is checked in the captured log.
            string log = served.ToString();
            Assert.Contains("ActualizarSalidas 'P01'", log);
            Assert.Contains("AsignaEmpresa ['E01']", log);
            Assert.Contains("GenerarRMT ['2026',12]", log);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KAcPlanH server = Connect();
            Login(server);
            server.Dispose();
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }

        [Fact]
        public void ServerFaultReachesCallerWithItsText()
        {
            KAcPlanH server = Connect();
            object dataOut;
            object owner = null;
            // A server fault's text is expected as the COMException message word for word: first
            // the refusal before login, then the refusal of an unknown provider.
            Assert.Equal("La sesion no ha iniciado: llame a ProgramLogin",
                Assert.Throws<COMException>(() => server.Generic(new object[] { 1 }, out dataOut)).Message);
            Login(server);
            Assert.Equal("Proveedor desconocido: Nada",
                Assert.Throws<COMException>(() => server.AS_GetParams("Nada", ref owner)).Message);
        }

        [Fact]
        public void LostConnectionIsRetriedAfterLoggingInAgain()
        {
            int count;
            object owner = "od";
            object parms = "p";
            object dataOut;
            string error;
            // Each Broken caller has lost its session, yet AS_GetRecords and then Progreso are
            // expected to succeed, which the server allows only after a new ProgramLogin.
            KAcPlanH caller = Broken();
            Assert.Equal("AS_GetRecords 'Clientes' 2 0 'SELECT 2' ['p'] 'od'",
                caller.AS_GetRecords("Clientes", 2, out count, 0, "SELECT 2", ref parms, ref owner));

            caller = Broken();
            Assert.Equal(1, caller.Progreso(new object[] { 75 }, out dataOut, out error));
            Assert.Equal(new object[] { 75 }, dataOut);
        }

        [Fact]
        public void ChangeWhoseReplyTimesOutIsNotSentAgain()
        {
            object dataOut;
            string error;
            int count;
            object owner = "od";
            KAcPlanH caller = Connect();
            Login(caller);
            // EjecutarSQL and AS_ApplyUpdates each run on the server, but their replies come after
            // the timeout. The caller reports inactivity, and a single log line per operation
            // shows that neither was sent again.
            Late(caller, "EjecutarSQL");
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => caller.EjecutarSQL(new object[] { "UPDATE t" }, out dataOut, out error)).Message);
            Late(caller, "AS_ApplyUpdates");
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => caller.AS_ApplyUpdates("Clientes", "d", 1, out count, ref owner)).Message);
            Assert.Single(served.ToString().Split('\n'), line => line.StartsWith("EjecutarSQL"));
            Assert.Single(served.ToString().Split('\n'), line => line.StartsWith("AS_ApplyUpdates"));

            Assert.Equal(1, caller.EjecutarSQL(new object[] { "UPDATE u" }, out dataOut, out error));
        }

        [Fact]
        public void LostConnectionWithoutRetryReportsInactivity()
        {
            object dataOut;
            object value = null;
            string error;
            // Generic, BuscarFechaServidor and AS_Execute on a lost session are expected to fail
            // with the inactivity text; each Broken call restarts the host.
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => Broken().Generic(new object[] { 1 }, out dataOut)).Message);
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => Broken().BuscarFechaServidor()).Message);
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => Broken().AS_Execute("Clientes", "x", ref value, ref value)).Message);

            KAcPlanH caller = Broken();
            // ProgramLogin on a lost session is expected not to throw, but to return 1 with
            // dataOut 0 and an error text.
            Assert.Equal(1, caller.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
            caller.Dispose();
        }

        [Fact]
        public void NonArrayInputIsReportedAsComException()
        {
            KAcPlanH server = Connect();
            object dataOut;
            string error;
            // A string where an object[] is expected fails as a COMException; for
            // BuscarPathProgramaArreglo the message names InvalidCastException.
            Assert.Throws<COMException>(() => server.ProgramLogin("ana", out dataOut, out error));
            Login(server);
            Assert.Contains("InvalidCastException",
                Assert.Throws<COMException>(() => server.BuscarPathProgramaArreglo("P01", "", "A", "ana", out dataOut)).Message);
        }
    }
}
