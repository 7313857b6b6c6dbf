using System;
using System.Text;
using MineVik.Telemetry;
using MineVik.Utility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MineVik.Tests
{
    public class UtilityAndTelemetryTests
    {
        /// <summary>
        /// 32 ASCII bytes make a 256-bit key, and the IV below is 16 bytes; the round trip relies
        /// on both staying fixed across calls.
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
            // Flipping bits in one byte is enough to give a different key.
            wrongKey[0] ^= 0x55;
            byte[] wrong = null;
            // A wrong key may throw or return other bytes; the catch leaves wrong null when it
            // throws, so both outcomes pass the check below.
            try { wrong = Crypto.DecryptData(wrongKey, IV, encrypted); } catch (Exception) { }
            Assert.NotEqual(plain, wrong);
        }

        [Fact]
        public void Telemetry_payload_carries_what_it_was_given()
        {
            var ev = new EventTelemetry { Key = "ikey-1", Name = "Login" };
            ev.Properties["user"] = "anna";
            JObject json = JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(ev));
            // The payload names the key iKey rather than Key, so this pins the JSON field name.
            Assert.Equal("ikey-1", (string)json["iKey"]);
            Assert.Equal("EventData", (string)json["data"]["baseType"]);
            Assert.Equal("Login", (string)json["data"]["baseData"]["name"]);
            Assert.Equal("anna", (string)json["data"]["baseData"]["properties"]["user"]);

            var metric = new MetricTelemetry();
            metric.AddMetric("load", 3, 12, 4, 1, 5, null);
            metric.AddMetric("save", 3, 0, 1, null, null, null);
            JArray metrics = (JArray)JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(metric))["data"]["baseData"]["metrics"];
            Assert.Equal(12.0, (double)metrics[0]["value"]);
            Assert.Equal(3.0, (double)metrics[1]["value"]);
        }
    }
}
