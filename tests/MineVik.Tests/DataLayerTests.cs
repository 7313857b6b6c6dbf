/*
 * Tests the data layer against real code paths: string encryption by a session's crypto, session
 * token handling against a local HTTP peer, a select command whose XML answer becomes a recordset,
 * licence checks and document record-type codes. Both HTTP tests build their own Peer, which logs
 * each request and answers with a body plus DOMO-Token and DOMO-Status headers taken from the
 * test's callback. Sessions reach that peer through LocalServer and the peer's port. The select
 * test also resolves a serializer through Forms DependencyService, so it installs platform
 * services first through UsePlatformServices.
 */
using System;
using System.Collections.Generic;
using System.Data.Pcl;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using MineVik.Data;
using MineVik.Data.Ocean;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Licensing;
using MineVik.DataModel.Core.Settings;
using MineVik.DataModel.Licensing;
using MineVik.DataModel.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace MineVik.Tests
{
    public class DataLayerTests
    {
        /// <summary>
        /// Shared by every server built here and by the expected log entries, so the assertions on
        /// Seen can spell out the DOMO-ClientID part.
        /// </summary>
        const string ClientID = "8423a395-3b85-4b19-bef2-c303a82b789d";

        /// <summary>
        /// A Standard-connection server on loopback; the activation key has a default so a test can
        /// vary only the key, as the wrong-key case does.
        /// </summary>
        static Server LocalServer(int port, string activationKey = "ABCD-EFGH-IJKL") => new Server
        {
            Address = "127.0.0.1", Port = port, ClientID = ClientID, ActivationKey = activationKey,
            ConnectionType = ServerConnectionType.Standard
        };

        [Fact]
        public void OceanCrypto_uses_the_protocol_key_and_a_wrong_activation_key_cannot_read_it()
        {
            // No peer is started in this test, so encrypting and decrypting must work without any
            // request being answered.
            var crypto = new OceanCrypto(new OceanServerSession(LocalServer(8085), null, null));
            string encrypted = crypto.EncryptBase64DataString("jdoe");
            // PBKDF1-SHA1 of the activation key salted with {CLIENTID}, IV from the ClientID's hex digits.
            Assert.Equal("gmbn6Nd98jeAsuaBgWAHUg==", encrypted);
            Assert.Equal("jdoe", crypto.DecryptBase64DataString(encrypted));

            // Same client ID and port, only the last character of the activation key differs; the
            // plain text must not come back, which shows the key feeds the cipher.
            var wrong = new OceanCrypto(new OceanServerSession(LocalServer(8085, "ABCD-EFGH-IJKM"), null, null));
            Assert.NotEqual("jdoe", wrong.DecryptBase64DataString(encrypted));
        }

        [Fact]
        public void Session_keeps_the_servers_token_and_begins_again_when_the_status_is_not_active()
        {
            // Counts GetVersion requests so the callback can answer the first one differently from
            // the replay.
            int versionCalls = 0;
            using var peer = new Peer(request =>
            {
                if (request.Url.AbsolutePath.EndsWith("/Security/BeginSession"))
                    return ("ReadyToAuthenticate", "T2", enumSessionStatus.Active);
                // The first answer says the session expired; the replay finds it active.
                return ++versionCalls == 1
                    ? ("", "T1", enumSessionStatus.Expired)
                    : ("<WebServiceVersion><Major>10</Major><Minor>5</Minor><Build>0</Build><Revision>0</Revision></WebServiceVersion>", "T2", enumSessionStatus.Active);
            });
            // The two null arguments are passed as in the other tests here.
            var session = new OceanServerSession(LocalServer(peer.Port), null, null);

            var version = session.GetVersion(true, 5000);

            // Trace: the first GetVersion goes out with no token, so the header is logged as empty
            // after the last bar; the peer answers Expired with T1, the session sends BeginSession
            // carrying T1, receives T2, then replays GetVersion with T2 and gets the version XML.
            Assert.Equal(new[]
            {
                "/MineVikWebServices/WebServiceInfo/GetVersion|" + ClientID + "|",
                "/MineVikWebServices/Security/BeginSession|" + ClientID + "|T1",
                "/MineVikWebServices/WebServiceInfo/GetVersion|" + ClientID + "|T2",
            }, peer.Seen);
            Assert.Equal(10, version.Major);
            // The token held is the one from the last answer, not the one from the expired reply.
            Assert.Equal("T2", session.Token);
            Assert.True(session.IsSessionValid);

            // Seen already holds three entries; with the status active, this call adds only its
            // own request.
            session.GetVersion(true, 5000);
            Assert.Equal(4, peer.Seen.Count); // active: no new session
        }

        [Fact]
        public void Select_command_answer_is_decrypted_into_a_recordset()
        {
            // One Guid column and one string column with a non-ASCII value, so the test checks
            // both the column type and that the text survives encryption and UTF-8 transport.
            var table = new DataTable("Patients");
            table.Columns.Add("PatID", typeof(Guid));
            table.Columns.Add("LastName", typeof(string));
            foreach (string name in new[] { "Ölund", "Berg" })
            {
                DataRow row = table.NewRow();
                row["PatID"] = Guid.NewGuid();
                row["LastName"] = name;
                table.Rows.Add(row);
            }
            var answer = new DataSet();
            answer.Tables.Add(table);

            // Assigned only after the peer exists, because the session needs the peer's port; the
            // callback reads the captured variable when a request arrives, by then it is set.
            OceanServerSession session = null;
            string body = null;
            using var peer = new Peer(request =>
            {
                // Kept so the test can check how the parameters were sent.
                body = new StreamReader(request.InputStream).ReadToEnd();
                var crypto = new OceanCrypto(session);
                // Encrypted with the session's symmetric key and the IV derived from the client
                // ID, the same material the client side holds.
                return (new DataSetSerialization().ToXml(answer, session.SymmetricKey, crypto.GetInitializationVector(ClientID)), "T", enumSessionStatus.Active);
            });
            session = new OceanServerSession(LocalServer(peer.Port), null, null);
            UsePlatformServices();
            // Registered after platform services exist, since DependencyService cannot work
            // without them.
            DependencyService.Register<IDataSetSerialization, DataSetSerialization>();

            Recordset rs = new CommandExecutorProxy(session).ExecuteSelectCommand(enumSelectCommandType.GetPatientsSQL,
                new List<CmdParam> { new CmdParam { Name = "LastName", Value = "%" } });

            Assert.Contains("/CommandExecutor/ExecuteSelectCommand|", peer.Seen[0]);
            // The parameter travels as XML, its name in a Name element.
            Assert.Contains("<Name>LastName</Name>", body);
            Assert.Equal(2, rs.RecordCount);
            Assert.Equal("Ölund", rs.Fields["LastName"].Value);
            // The column type comes back as Guid, not as a string.
            Assert.Equal(typeof(Guid), rs.Fields["PatID"].DataType);
        }

        [Fact]
        public void Licence_needs_a_non_zero_value_and_an_unexpired_or_never_expiring_date()
        {
            var today = new DateTime(2026, 12, 13);
            // Wraps one licence entry under the key DM_MAIN and asks for the DM_Main point as of
            // the fixed day.
            bool Has(string value, DateTime expires) => Data.Licensing.DataFactory.HasLicenseFor(
                new Dictionary<string, IDoliItem> { ["DM_MAIN"] = new DoliItem { Code = "DM_Main", Value = value, ExpDate = expires } },
                today, enumMisarioLicensePoint.DM_Main);

            // A value of "0" fails even though the expiry lies thirty days ahead.
            Assert.False(Has("0", today.AddDays(30)));
            // A non-zero value fails once the expiry date is a day past.
            Assert.False(Has("1", today.AddDays(-1)));
            // This date is taken as never expiring, so the licence holds although it lies long
            // before the day checked.
            Assert.True(Has("1", new DateTime(1899, 12, 30)));
        }

        [Fact]
        public void Documents_are_asked_for_by_the_record_type_code_of_their_entity()
        {
            Assert.Equal("PAT", Data.Documents.DataFactory.GetRecordType(enumEntityType.Patient));
            Assert.Equal("LOC", Data.Documents.DataFactory.GetRecordType(enumEntityType.Location));
            // NonUser maps to EMPL, not to a code named after the entity.
            Assert.Equal("EMPL", Data.Documents.DataFactory.GetRecordType(enumEntityType.NonUser));
        }

        /// <summary>DependencyService needs Device.PlatformServices; keeps one that Forms.Init set.</summary>
        static void UsePlatformServices()
        {
            // Reading the property is the probe: it throws InvalidOperationException when nothing
            // has set it.
            try { _ = Device.PlatformServices; }
            catch (InvalidOperationException) { Device.PlatformServices = DispatchProxy.Create<IPlatformServices, AssembliesOnly>(); }
        }

        /// <summary>
        /// Implements IPlatformServices through DispatchProxy: GetAssemblies returns the current
        /// AppDomain's assemblies, and any other member throws NotSupportedException naming the
        /// method, so use beyond the assembly list fails loudly.
        /// </summary>
        public class AssembliesOnly : DispatchProxy
        {
            protected override object Invoke(MethodInfo method, object[] args) =>
                method.Name == nameof(IPlatformServices.GetAssemblies) ? AppDomain.CurrentDomain.GetAssemblies() : throw new NotSupportedException(method.Name);
        }

        /// <summary>A local HTTP peer on 127.0.0.1 that records path|DOMO-ClientID|DOMO-Token of each request.</summary>
        sealed class Peer : IDisposable
        {
            readonly HttpListener _listener = new HttpListener();
            public List<string> Seen { get; } = new List<string>();
            public int Port { get; }

            public Peer(Func<HttpListenerRequest, (string Body, string Token, enumSessionStatus Status)> answer)
            {
                // Binding to port 0 lets the OS pick a free port; the probe is stopped so
                // HttpListener can take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
                _listener.Start();
                // Serves requests one at a time on a pool thread; after Dispose closes the
                // listener, GetContextAsync throws and the loop returns.
                Task.Run(async () =>
                {
                    while (true)
                    {
                        HttpListenerContext context;
                        try { context = await _listener.GetContextAsync(); } catch { return; }
                        HttpListenerRequest request = context.Request;
                        // A missing header formats as empty, which is why the first expected entry
                        // ends with a bare bar.
                        lock (Seen) Seen.Add($"{request.Url.AbsolutePath}|{request.Headers["DOMO-ClientID"]}|{request.Headers["DOMO-Token"]}");
                        var (body, token, status) = answer(request);
                        context.Response.Headers["DOMO-Token"] = token;
                        // The status goes out as its integer value.
                        context.Response.Headers["DOMO-Status"] = ((int)status).ToString();
                        byte[] bytes = Encoding.UTF8.GetBytes(body);
                        // Length is set before writing, so the whole body is sent with a known
                        // size.
                        context.Response.ContentLength64 = bytes.Length;
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
            }

            public void Dispose() => _listener.Close();
        }
    }
}
