// Stands in for the practice server's database and client registry: an in-memory store seeded from
// one data file (seed.json). Every top-level array of the seed is a table of rows (JSON objects
// keyed by the column names the client reads); "Server" holds the server's own settings. What a
// client writes is written into the rows, so a later read returns it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using MineVik.DataModel;

namespace OceanServer
{
    /// <summary>
    /// A device registered with GetNewClientID, with the activation code issued for it and its
    /// session.
    /// </summary>
    public class Client
    {
        public string ClientID;
        public string Name;
        public string ActivationCode;
        public bool Activated;
        public string Token = string.Empty;
        /// <summary>The authenticated employee's row, or null.</summary>
        public JsonObject Employee;
        public string Platform;
        public string ClientVersion;
    }

    public class Store
    {
        const string CodeChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        readonly ConcurrentDictionary<string, Client> _Clients = new ConcurrentDictionary<string, Client>();

        public JsonObject Server { get; }
        public Dictionary<string, List<JsonObject>> Tables { get; }
        /// <summary>Lock held while rows are read and written.</summary>
        public object Sync { get; } = new object();
        public Client LastClient { get; private set; }
        public WebServiceVersion Version => new WebServiceVersion((string)Server["Version"]);

        public Store(string seedPath)
        {
            JsonObject seed = JsonNode.Parse(File.ReadAllText(seedPath)).AsObject();
            Server = seed["Server"].AsObject();
            Tables = seed.Where(t => t.Value is JsonArray)
                .ToDictionary(t => t.Key, t => t.Value.AsArray().Select(r => r.AsObject()).ToList(), StringComparer.OrdinalIgnoreCase);

            // Dates in the seed are relative to today, so the data never goes stale:
            // PasswordAgeDays becomes PasswordChanged, Day (offset) and Time become Start.
            foreach (JsonObject row in Tables.Values.SelectMany(t => t))
            {
                if (row["PasswordAgeDays"] != null)
                    row["PasswordChanged"] = DateTime.Today.AddDays(-(int)row["PasswordAgeDays"]).ToString("s");
                if (row["Day"] != null)
                    row["Start"] = DateTime.Today.AddDays((int)row["Day"]).Add(TimeSpan.Parse((string)row["Time"])).ToString("s");
            }
        }

        public List<JsonObject> Rows(string table)
        {
            if (!Tables.TryGetValue(table, out List<JsonObject> rows))
                Tables[table] = rows = new List<JsonObject>();
            return rows;
        }

        /// <summary>User names match regardless of case; passwords exactly.</summary>
        public JsonObject Employee(string userName)
        {
            lock (Sync)
                return Rows("Employees").FirstOrDefault(e => string.Equals((string)e["UserName"], userName, StringComparison.OrdinalIgnoreCase));
        }

        public DateTime PasswordExpires(JsonObject employee)
        {
            return DateTime.Parse((string)employee["PasswordChanged"]).AddDays((int)Server["PasswordLifetimeDays"]);
        }

        public static string NormalizeID(string id)
        {
            return Guid.TryParse(id, out Guid guid) ? guid.ToString() : null;
        }

        public Client Client(string clientId)
        {
            string id = NormalizeID(clientId);
            return id != null && _Clients.TryGetValue(id, out Client client) ? client : null;
        }

        /// <summary>The client named by the request's DOMO-ClientID header.</summary>
        public Client Client(HttpContext context)
        {
            return Client(context.Request.Headers["DOMO-ClientID"].ToString());
        }

        /// <summary>
        /// Registers a device and issues its 8-character activation code, printed as a practice
        /// admin would read it off the server.
        /// </summary>
        public Client NewClient(string name)
        {
            Client client = new Client { ClientID = Guid.NewGuid().ToString(), Name = name, ActivationCode = RandomNumberGenerator.GetString(CodeChars, 8) };
            _Clients[client.ClientID] = client;
            LastClient = client;
            Console.WriteLine("Activation code for " + name + " (" + client.ClientID + "): " + client.ActivationCode);
            return client;
        }
    }
}
