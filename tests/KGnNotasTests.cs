using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using KGnNotasBD;
using StandInServer;
using Xunit;

namespace KGnNotasBD.Tests
{
    /// <summary>
    /// Each job runs through KGnNotas against the stand-in server, which prints every call it gets.
    /// </summary>
    public class KGnNotasTests : IClassFixture<KGnNotasTests.Server>
    {
        public class Server : IDisposable
        {
            /// <summary>
            /// Receives every Console line once the constructor has run, including the line
            /// AppServer prints for each call it gets.
            /// </summary>
            public readonly StringWriter Output = new StringWriter();
            public readonly string Address;
            public ServiceHost Host;

            public Server()
            {
                // Port 0 lets the system pick a free loopback port; the listener stops at once so
                // the host can bind that port.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                // The host listens at Address/KGnNotasWCF, and Connect passes KGnNotasWCF to
                // Set_Appserver as the service name.
                Address = "net.tcp://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                // Each write on the synchronized wrapper locks the wrapper itself, so a test that
                // locks Console.Out blocks the server's printing.
                Console.SetOut(TextWriter.Synchronized(Output));
                Restart();
            }

            /// <summary>
            /// Closing the host drops every session on it, so a client that had logged in loses
            /// that login.
            /// </summary>
            public void Restart()
            {
                if (Host != null)
                    Host.Close();
                Host = AppServer.Start(Address + "/KGnNotasWCF");
            }

            public void Dispose()
            {
                Host.Close();
            }
        }

        private readonly Server server;
        /// <summary>
        /// These are out and ref targets; xUnit makes a new instance per test, so ownerData starts
        /// null and is echoed as null.
        /// </summary>
        private object dataOut, ownerData;
        private string error;
        private int count;

        public KGnNotasTests(Server server)
        {
            this.server = server;
        }

        /// <summary>
        /// Ignores the login result; with an empty password the session stays without a login, so
        /// Call refuses every later call.
        /// </summary>
        private KGnNotas Connect(string password = "secreto")
        {
            var notas = new KGnNotas();
            notas.Set_Appserver(server.Address, "KGnNotasWCF");
            notas.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
            return notas;
        }

        /// <summary>
        /// Holds the server's console for 2 s, so the server stalls on the call past the client's
        /// 1 s timeout and then runs it. Mono's server can then hang the next connection while it
        /// answers the aborted channel, so it starts afresh.
        /// </summary>
        private void AssertTimesOutWithoutResending(KGnNotas notas, Action call)
        {
            // Reads the private field com by reflection; if it is renamed, GetField returns null
            // and this line throws NullReferenceException.
            var channel = (IContextChannel)typeof(KGnNotas).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(notas);
            channel.OperationTimeout = TimeSpan.FromSeconds(1);
            var held = new ManualResetEventSlim();
            // held is set only inside the lock, so the call below starts while Console.WriteLine,
            // Call's first step on the server, is blocked.
            Task stall = Task.Run(() => { lock (Console.Out) { held.Set(); Thread.Sleep(2000); } });
            held.Wait();
            // The client's one-second timeout reaches the caller as a COMException carrying this
            // text.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(call).Message);
            // Waits until the lock is released, so the server can finish the stalled call before
            // the host is replaced.
            stall.Wait();
            server.Restart();
        }

        [Fact]
        public void ProgramLogin_LogsInAndRefusesAnEmptyPassword()
        {
            using (var notas = new KGnNotas())
            {
                notas.Set_Appserver(server.Address, "KGnNotasWCF");
                // An empty password gives 1 and the server's text in error, and leaves the session
                // without a login.
                Assert.Equal(1, notas.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
                Assert.Equal("User and password are required", error);
                Assert.Equal(0, notas.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
                Assert.Equal(new object[] { "ana" }, dataOut);
            }
        }

        [Fact]
        public void AS_GetRecords_ReturnsRecordsAndEmptiesParams()
        {
            using (var notas = Connect())
            {
                object param = new object[] { 1, new object[] { "a", 2 } };
                Assert.Equal(new object[] { "P", -1, 0, "SQL", new object[] { 1, new object[] { "a", 2 } }, null },
                    notas.AS_GetRecords("P", -1, out count, 0, "SQL", ref param, ref ownerData));
                Assert.Equal(-1, count);
                Assert.Equal("", param);
            }
        }

        [Fact]
        public void NullDBNullAndSingleValues_AreShapedForTheService()
        {
            using (var notas = Connect())
            {
                object param = 5;
                // A null CommandText arrives as an empty string at index 3, and the single value 5
                // arrives as {5} at index 4.
                object[] sent = (object[])notas.AS_GetRecords("P", 1, out count, 0, null, ref param, ref ownerData);
                Assert.Equal("", sent[3]);
                Assert.Equal(new object[] { 5 }, sent[4]);
                param = DBNull.Value;
                // DBNull arrives as an array holding one empty string, whether it is sent as
                // Params, as Data or as Generic's input; Generic then returns that array's length,
                // 1.
                Assert.Equal(new object[] { "" }, ((object[])notas.AS_GetRecords("P", 1, out count, 0, "SQL", ref param, ref ownerData))[4]);
                Assert.Equal(new object[] { "P", new object[] { "" } }, notas.AS_DataRequest("P", DBNull.Value));
                Assert.Equal(1, notas.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, dataOut);
            }
        }

        [Fact]
        public void AS_ApplyUpdates_ReturnsDBNullForNoErrors()
        {
            using (var notas = Connect())
            {
                Assert.Equal(DBNull.Value, notas.AS_ApplyUpdates("P", new object[] { 1 }, 0, out count, ref ownerData));
                Assert.Equal(0, count);
                AssertTimesOutWithoutResending(notas, () => notas.AS_ApplyUpdates("P", new object[] { 2 }, 0, out count, ref ownerData));
            }
        }

        [Fact]
        public void AS_DataRequest_ReachesTheServer()
        {
            using (var notas = Connect())
                Assert.Equal(new object[] { "P", new object[] { "x" } }, notas.AS_DataRequest("P", new object[] { "x" }));
        }

        [Fact]
        public void Generic_ReturnsResultAndDataOut()
        {
            using (var notas = Connect())
                Assert.Equal(2, notas.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
        }

        [Fact]
        public void AS_GetProviderNames_NamesTheSessionsProviders()
        {
            using (var notas = Connect())
            {
                // AS_ calls add their provider to a list kept for each session, and
                // AS_GetProviderNames joins the distinct names with commas, so this gives P1.
                notas.AS_DataRequest("P1", DBNull.Value);
                Assert.Equal("P1", notas.AS_GetProviderNames());
            }
        }

        [Fact]
        public void AS_GetParams_ReachesTheServer()
        {
            using (var notas = Connect())
                Assert.Equal(new object[] { "P1", null }, notas.AS_GetParams("P1", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest_ReachesTheServer()
        {
            using (var notas = Connect())
                Assert.Equal(new object[] { "P2", "row", 3, null }, notas.AS_RowRequest("P2", "row", 3, ref ownerData));
        }

        [Fact]
        public void AS_Execute_HandsBackParams()
        {
            using (var notas = Connect())
            {
                object param = new object[] { 7 };
                notas.AS_Execute("P1", "DELETE", ref param, ref ownerData);
                Assert.Equal(new object[] { "P1", "DELETE", new object[] { 7 }, null }, param);
            }
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersDate()
        {
            using (var notas = Connect())
                Assert.InRange(notas.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_ReachesTheServer()
        {
            using (var notas = Connect())
                notas.ActualizarSalidas("PROG01");
            // The code arrives as Call's one input element, so the printed line reads
            // ActualizarSalidas {PROG01}.
            Assert.Contains("ActualizarSalidas {PROG01}", server.Output.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsDataOut()
        {
            using (var notas = Connect())
                notas.BuscarPathProgramaArreglo(new object[] { "PROG01" }, "p", "T", "U", out dataOut);
            Assert.Equal(new object[] { new object[] { "PROG01" }, "p", "T", "U" }, dataOut);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServersResult()
        {
            using (var notas = Connect())
                Assert.Equal(2, notas.GenerarRMT(new object[] { "a", "b" }));
        }

        [Fact]
        public void AsignaEmpresa_ReachesTheServer()
        {
            using (var notas = Connect())
                notas.AsignaEmpresa(new object[] { "EMP01" });
            // The array itself becomes Call's input, so the line shows {EMP01}, not a nested
            // array.
            Assert.Contains("AsignaEmpresa {EMP01}", server.Output.ToString());
        }

        [Fact]
        public void EjecutarSQL_ReturnsResultAndDataOut()
        {
            using (var notas = Connect())
            {
                // 1 is the length of the one-element input, which also comes back as dataOut.
                Assert.Equal(1, notas.EjecutarSQL(new object[] { "UPDATE" }, out dataOut, out error));
                Assert.Equal(new object[] { "UPDATE" }, dataOut);
                Assert.Equal("", error);
                AssertTimesOutWithoutResending(notas, () => notas.EjecutarSQL(new object[] { "UPDATE" }, out dataOut, out error));
            }
        }

        [Fact]
        public void Faults_BecomeCOMExceptions()
        {
            // Without a login, the server's FaultException text reaches the caller inside a
            // COMException.
            using (var notas = Connect(""))
            {
                Assert.Contains("Generic: the session has not logged in",
                    Assert.Throws<COMException>(() => notas.Generic(new object[0], out dataOut)).Message);
            }
            using (var notas = Connect())
            {
                Assert.Contains("System.InvalidCastException",
                    Assert.Throws<COMException>(() => notas.BuscarPathProgramaArreglo("PROG01", "", "", "", out dataOut)).Message);
            }
        }

        [Fact]
        public void AfterARestart_RetryingCallsLogInAgainAndOthersAskToLogIn()
        {
            using (var notas = Connect())
            {
                object param = 1;
                Action[] retrying =
                {
                    () => Assert.Equal(DBNull.Value, notas.AS_ApplyUpdates("P", 1, 0, out count, ref ownerData)),
                    () => Assert.NotNull(notas.AS_GetRecords("P", 1, out count, 0, "", ref param, ref ownerData)),
                    () => Assert.NotNull(notas.AS_DataRequest("P", DBNull.Value)),
                    () => Assert.Equal("", notas.AS_GetProviderNames()),
                    () => Assert.NotNull(notas.AS_GetParams("P", ref ownerData)),
                    () => Assert.NotNull(notas.AS_RowRequest("P", 1, 0, ref ownerData)),
                    () => Assert.Equal(1, notas.EjecutarSQL(new object[] { "SQL" }, out dataOut, out error)),
                };
                // Each call follows a restart that dropped its session, yet it is expected to
                // succeed; AS_GetProviderNames gives an empty string because the new session has
                // recorded no providers.
                foreach (Action call in retrying)
                {
                    server.Restart();
                    call();
                }
                // Generic, after the same restart, is expected to fail with the timeout text.
                server.Restart();
                Assert.Contains("El tiempo de inactividad ha sido superado",
                    Assert.Throws<COMException>(() => notas.Generic(new object[0], out dataOut)).Message);
            }
        }

        [Fact]
        public void Dispose_ClosesTheChannelAndAbortsAFaultedOne()
        {
            var notas = Connect();
            notas.Dispose();
            // A call after Dispose fails with a COMException naming ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => notas.BuscarFechaServidor()).Message);
            notas = Connect();
            // The restart cuts this client's session, so the next call fails and leaves the
            // channel faulted.
            server.Restart();
            Assert.Throws<COMException>(() => notas.BuscarFechaServidor());
            // Close would throw on the faulted channel.
            notas.Dispose();
        }
    }
}
