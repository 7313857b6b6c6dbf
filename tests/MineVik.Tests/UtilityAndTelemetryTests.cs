/*
 * Checks the encryption helper, key derivation and telemetry JSON against fixed inputs, then sends
 * an exception through the telemetry processor. The last test swaps process-wide settings (the
 * default HttpClient proxy and two telemetry config values) for a local listener that captures the
 * posted JSON, and puts them back in a finally block.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MineVik.Telemetry;
using MineVik.Telemetry.Data;
using MineVik.Utility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MineVik.Tests
{
    public class UtilityAndTelemetryTests
    {
        /// <summary>
        /// A 32-byte key and a 16-byte IV, fixed so that encrypting and then decrypting gives back
        /// the same bytes on every run.
        /// </summary>
        static readonly byte[] Key = Encoding.ASCII.GetBytes("0123456789abcdef0123456789abcdef");
        static readonly byte[] IV = Encoding.ASCII.GetBytes("fedcba9876543210");

        [Fact]
        public void Crypto_round_trips_and_a_wrong_key_does_not_give_the_text_back()
        {
            byte[] plain = Encoding.UTF8.GetBytes("Patient note: brackets on 2026-12-13");
            byte[] encrypted = Crypto.EncryptData(Key, IV, plain);
            Assert.NotEqual(plain, encrypted);
            Assert.Equal(plain, Crypto.DecryptData(Key, IV, encrypted));

            byte[] wrongKey = (byte[])Key.Clone();
            // Flipping bits in the first byte is enough to make the key differ.
            wrongKey[0] ^= 0x55;
            byte[] wrong = null;
            // A wrong key may throw or may return other bytes; either way the result must not
            // equal the plain text, so a throw just leaves it null.
            try { wrong = Crypto.DecryptData(wrongKey, IV, encrypted); } catch (Exception) { }
            Assert.NotEqual(plain, wrong);
        }

        [Fact]
        public void Derived_bytes_of_a_second_call_follow_those_of_the_first()
        {
            byte[] salt = Encoding.UTF8.GetBytes("{8423A395-3B85-4B19-BEF2-C303A82B789D}");
            byte[] key = new PasswordDeriveBytes("ABCDEFGHIJKL", salt, "SHA1", 1024).GetBytes(16);
            var derive = new PasswordDeriveBytes("ABCDEFGHIJKL", salt, "SHA1", 1024);
            // Two 8-byte reads from one instance must match the two halves of a single 16-byte
            // read, so a second GetBytes call continues from where the first stopped.
            Assert.Equal(key[..8], derive.GetBytes(8));
            Assert.Equal(key[8..], derive.GetBytes(8));
        }

        [Fact]
        public void Telemetry_payload_carries_what_it_was_given()
        {
            var ev = new EventTelemetry { Key = "ikey-1", Name = "Login" };
            ev.Properties["user"] = "anna";
            JObject json = JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(ev));
            Assert.Equal("ikey-1", (string)json["iKey"]);
            Assert.Equal("EventData", (string)json["data"]["baseType"]);
            Assert.Equal("Login", (string)json["data"]["baseData"]["name"]);
            Assert.Equal("anna", (string)json["data"]["baseData"]["properties"]["user"]);

            var metric = new MetricTelemetry();
            metric.AddMetric("load", 3, 12, 4, 1, 5, null);
            metric.AddMetric("save", 3, 0, 1, null, null, null);
            JArray metrics = (JArray)JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(metric))["data"]["baseData"]["metrics"];
            // For these inputs the first metric serializes with value 12 and the second with value
            // 3.
            Assert.Equal(12.0, (double)metrics[0]["value"]);
            Assert.Equal(3.0, (double)metrics[1]["value"]);
        }

        [Fact]
        public async Task An_exception_is_sent_with_its_stack_trace_beside_the_app_properties()
        {
            // The telemetry service is reached through a local HTTP proxy that keeps the exception item posted.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var proxy = new HttpListener();
            // The wildcard host is needed because proxied requests name the telemetry host, not
            // localhost.
            proxy.Prefixes.Add($"http://*:{port}/");
            proxy.Start();
            var posted = new TaskCompletionSource<string>();
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    // GetContextAsync throws once the listener is stopped in the finally block,
                    // and that ends the loop.
                    try { context = await proxy.GetContextAsync(); } catch { return; }
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    context.Response.Close();
                    // Only the exception item completes the task; any other post is answered and
                    // ignored.
                    if (body.Contains("\"ExceptionData\""))
                        posted.TrySetResult(body);
                }
            });
            IWebProxy defaultProxy = HttpClient.DefaultProxy;
            string rootUri = TelemetryConfig.ApplicationInsightsRootUri, appName = TelemetryConfig.PubAppName;
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port, true);
            // A .invalid host never resolves, so the request can only be answered through the
            // proxy.
            TelemetryConfig.ApplicationInsightsRootUri = "http://telemetry.invalid/v2/track";
            try
            {
                Exception thrown;
                try { throw new InvalidOperationException("Save failed"); } catch (Exception e) { thrown = e; }
                TelemetryConfig.PubAppName = "MineVik";

                Assert.True(await TelemetryProcessor.AddTelemetryData(TelemetryDataType.Exception, new CustomExceptionTelemetry { Exception = thrown }));
                // The 30-second limit makes the test fail rather than hang if nothing is posted.
                JObject properties = (JObject)JObject.Parse(await posted.Task.WaitAsync(TimeSpan.FromSeconds(30)))["data"]["baseData"]["properties"];
                Assert.Equal(thrown.StackTrace, (string)properties["StackTrace"]);
                Assert.Equal("MineVik", (string)properties["PubAppName"]);
            }
            finally
            {
                // These are static settings, so they are restored for the other tests.
                HttpClient.DefaultProxy = defaultProxy;
                TelemetryConfig.ApplicationInsightsRootUri = rootUri;
                TelemetryConfig.PubAppName = appName;
                proxy.Stop();
            }
        }
    }
}
