using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Xunit;

namespace KNmPreacBD.Tests
{
    /// <summary>Runs the stand-in application server in-process on a free loopback port.</summary>
    public sealed class Server : IDisposable
    {
        /// <summary>
        /// The port is kept so that Restart reopens the host at the same address that existing
        /// clients point to.
        /// </summary>
        public readonly int Port;
        private ServiceHost host;

        public Server()
        {
            // Port 0 lets the OS pick a free port. The listener is stopped right away so the
            // service host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Restart();
        }

        /// <summary>Aborts the host, if any, and opens it again on the same port once it accepts.</summary>
        public void Restart()
        {
            // host is null only on the first call, made from the constructor.
            if (host != null)
            {
                // Abort closes the host without waiting, so open client sessions are lost.
                host.Abort();
            }
            host = RemoteAppService.RemoteAppService.Start(Port);
            // Connects up to 51 times, 100 ms apart. When i reaches 50 the filter is false and the
            // SocketException propagates out of the fixture.
            for (int i = 0; ; i++)
            {
                try
                {
                    new TcpClient("localhost", Port).Close();
                    return;
                }
                catch (SocketException) when (i < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            host.Abort();
        }
    }

    public class KNmPreacTests : IClassFixture<Server>
    {
        private readonly Server server;
        /// <summary>
        /// Passed by ref to every Midas call in this test class.
        /// </summary>
        private object ownerData = "";

        public KNmPreacTests(Server server)
        {
            this.server = server;
        }

        private KNmPreac Connect(string user)
        {
            KNmPreac client = new KNmPreac();
            client.Set_Appserver("localhost", server.Port.ToString());
            object dataOut;
            string error;
            // Every helper-made client is already logged in; a refused login fails the test here.
            Assert.Equal(0, client.ProgramLogin(new object[] { user }, out dataOut, out error));
            return client;
        }

        private Midas.IAppServer Save(string provider, string records)
        {
            Midas.IAppServer client = Connect("ana");
            int errorCount;
            // The stub returns null when no line is rejected, and this expects it to arrive as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates(provider, Encoding.UTF8.GetBytes(records), -1, out errorCount, ref ownerData));
            return client;
        }

        private static string Text(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet);
        }

        [Fact]
        public void LoginIsRefusedForAnEmptyUserAndGivesTheSessionOtherwise()
        {
            using (KNmPreac client = new KNmPreac())
            {
                client.Set_Appserver("localhost", server.Port.ToString());
                object dataOut;
                string error;
                Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out dataOut, out error));
                Assert.Equal("El usuario es obligatorio", error);

                Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
                object[] data = (object[])dataOut;
                Assert.Equal("ana", data[0]);
                // The second item is the WCF session id of the new session.
                Assert.StartsWith("urn:uuid:", (string)data[1]);
            }
        }

        [Fact]
        public void SavedRecordsAreReadBackAndARejectedOneComesBack()
        {
            Midas.IAppServer client = Save("Save", "one\ntwo\n");
            int errorCount;
            // two is already held, so it comes back as the rejected packet with errorCount 1,
            // while three is added.
            Assert.Equal("two\n", Text(client.AS_ApplyUpdates("Save", Encoding.UTF8.GetBytes("two\nthree\n"), -1, out errorCount, ref ownerData)));
            Assert.Equal(1, errorCount);

            int recsOut;
            object parameters = DBNull.Value;
            // Count -1 returns every record in insertion order. DBNull Params come back as an
            // empty string.
            Assert.Equal("one\ntwo\nthree\n", Text(client.AS_GetRecords("Save", -1, out recsOut, 0, null, ref parameters, ref ownerData)));
            Assert.Equal(3, recsOut);
            Assert.Equal("", parameters);

            parameters = 5;
            // t matches two and three; Count 1 keeps the first, two.
            Assert.Equal("two\n", Text(client.AS_GetRecords("Save", 1, out recsOut, 0, "t", ref parameters, ref ownerData)));
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void ProviderNamesAndParamsDescribeTheStore()
        {
            Midas.IAppServer client = Save("Names", "one\ntwo\n");
            // Contains, not Equal, because the shared store also holds the other tests' providers.
            Assert.Contains("Names\n", Text(client.AS_GetProviderNames()));
            Assert.Equal(2, client.AS_GetParams("Names", ref ownerData));
        }

        [Fact]
        public void RowAndDataRequestsReachTheProviderAndDBNullDataIsSentAsAnEmptyString()
        {
            Midas.IAppServer client = Save("Rows", "one\ntwo\n");
            // two is at index 1 of one, two.
            Assert.Equal(1, client.AS_RowRequest("Rows", "two", 0, ref ownerData));
            Assert.Equal("1\n-1\n", Text(client.AS_DataRequest("Rows", new object[] { "two", "six" })));
            // DBNull is sent as an empty string, which no record equals, so the result is -1.
            Assert.Equal("-1\n", Text(client.AS_DataRequest("Rows", DBNull.Value)));
        }

        [Fact]
        public void ExecuteRunsTheProviderCommand()
        {
            Midas.IAppServer client = Save("Execute", "one\ntwo\nthree\n");
            object parameters = "";
            // o matches one and two, so 2 records go and three remains.
            client.AS_Execute("Execute", "o", ref parameters, ref ownerData);
            Assert.Equal(2, parameters);
            Assert.Equal(1, client.AS_GetParams("Execute", ref ownerData));
        }

        [Fact]
        public void GenericSendsItsArrayAndDBNullAsAnEmptyString()
        {
            using (KNmPreac client = Connect("ana"))
            {
                object dataOut;
                Assert.Equal(2, client.Generic(new object[] { "a", 7 }, out dataOut));
                Assert.Equal(new object[] { 7, "a" }, dataOut);
                // DBNull becomes a one-item array holding an empty string.
                Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, dataOut);
            }
        }

        [Fact]
        public void ServerDateIsTheServersClock()
        {
            using (KNmPreac client = Connect("ana"))
            {
                // The server runs in this process, so a minute's margin only absorbs call time.
                Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ProgramExitsShowInTheProgramPaths()
        {
            using (KNmPreac client = Connect("ana"))
            {
                // Exits are counted per session: P1 once, P2 never.
                client.ActualizarSalidas("P1");
                object dataOut;
                client.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "-x", "A", "ana", out dataOut);
                Assert.Equal(new object[] { "/A/ana/P1 -x 1", "/A/ana/P2 -x 0" }, dataOut);
            }
        }

        [Fact]
        public void RmtNeedsTheAssignedCompany()
        {
            using (KNmPreac client = Connect("ana"))
            {
                // The session has no company yet; after AsignaEmpresa the same session gets 0.
                Assert.Equal(1, client.GenerarRMT(new object[] { "2026" }));
                client.AsignaEmpresa(new object[] { "ACME" });
                Assert.Equal(0, client.GenerarRMT(new object[] { "2026" }));
            }
        }

        [Fact]
        public void SqlRunsInTheSessionAndAnEmptyStatementIsRefused()
        {
            using (KNmPreac client = Connect("ana"))
            {
                object dataOut;
                string error;
                Assert.Equal(0, client.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
                // The company is empty because this session never assigned one.
                Assert.Equal(new object[] { "ana", "", "select 1" }, dataOut);
                // A whitespace-only statement trims to empty and is refused with 1.
                Assert.Equal(1, client.EjecutarSQL(new object[] { " " }, out dataOut, out error));
                Assert.Equal("La sentencia SQL está vacía", error);
            }
        }

        [Fact]
        public void ServiceFaultsArriveAsComExceptionsWithTheServicesText()
        {
            using (KNmPreac client = new KNmPreac())
            {
                client.Set_Appserver("localhost", server.Port.ToString());
                // Without a login the stub faults, and the test expects the fault text as the
                // COMException message.
                Assert.Equal("No se ha iniciado sesión", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
            }
            Midas.IAppServer other = Connect("ana");
            Assert.Equal("El proveedor Nothing no existe", Assert.Throws<COMException>(() => other.AS_GetParams("Nothing", ref ownerData)).Message);
        }

        [Fact]
        public void ALostConnectionIsReopenedWithTheLoginForTheCallsThatRetry()
        {
            // Stored before the restart; the static store keeps it afterwards.
            Save("Lost", "one\n");
            // Each client has its own session, all opened before the restart; idle is never
            // called.
            KNmPreac generic = Connect("ana"), execute = Connect("ana"), records = Connect("ana"), sql = Connect("bea"), idle = Connect("ana");
            server.Restart();

            object dataOut;
            // Generic is not retried after the lost session; it fails with the inactivity message.
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente",
                Assert.Throws<COMException>(() => generic.Generic(new object[] { "a" }, out dataOut)).Message);
            object parameters = "one";
            // AS_Execute fails as well, so one is not removed, as the next read shows.
            Assert.Throws<COMException>(() => ((Midas.IAppServer)execute).AS_Execute("Lost", "one", ref parameters, ref ownerData));

            int recsOut;
            parameters = "";
            // AS_GetRecords succeeds after the restart and still finds one.
            Assert.Equal("one\n", Text(((Midas.IAppServer)records).AS_GetRecords("Lost", -1, out recsOut, 0, "", ref parameters, ref ownerData)));
            string error;
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            // The reopened session logs in as bea, the user this client logged in with, not ana.
            Assert.Equal("bea", ((object[])dataOut)[0]);

            // Aborts the sessions again, so generic and idle are disposed while the server no
            // longer holds them.
            server.Restart();
            generic.Dispose();
            idle.Dispose();
        }
    }
}
