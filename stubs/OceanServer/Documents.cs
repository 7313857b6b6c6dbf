// Stands in for the server's Documents area (notes/server.md §2.6): an entity's document files are
// rows of the "Documents" table (owner RecordID/RecordType, Path "Folder\Name", DocShareID when the
// file is shared, Content in Base64). A file is read back encrypted for the session; uploads (the
// body and, for a not-shared document, its path encrypted) are written there under the table code
// the client names, so the entity's document list (asked for with its record type) and GetDocument
// return them; a file signed for a share goes beside the shared one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using MineVik.DataModel;

namespace OceanServer
{
    public static class Documents
    {
        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("/Documents/GetDocument", (HttpContext c, Store store) =>
            {
                JsonObject document = Document(store, Wire.Query(c, "recordID"), Wire.Query(c, "filePath"));
                return Images.Binary(store.Client(c), document == null ? null : Convert.FromBase64String((string)document["Content"]));
            });

            // The files shared to the entity, the owner's names and the file name encrypted.
            app.MapGet("/Documents/GetSharedDocumentInfoList", (HttpContext c, Store store) =>
            {
                Client client = store.Client(c);
                string sharedTo = Wire.Query(c, "entitySharedToID");
                return Images.Xml(new XElement("ArrayOfDocumentInfo", client == null ? null : Images.Rows(store, "Documents")
                    .Where(d => !string.IsNullOrEmpty((string)d["DocShareID"]) && Images.SameID(d["SharedToID"] ?? d["RecordID"], sharedTo)).Select(d =>
                    {
                        JsonObject owner = Entity(store, (string)d["RecordID"]);
                        return new XElement("DocumentInfo", new XAttribute("DocumentID", (string)d["DocumentID"] ?? (string)d["DocShareID"]), new XAttribute("DocumentShareID", (string)d["DocShareID"]),
                            new XAttribute("DateShared", (string)d["DateShared"] ?? string.Empty), new XAttribute("FileDate", (string)d["DateCreated"] ?? string.Empty),
                            new XAttribute("FileName", SessionCrypto.Encrypt(client, Name(d))), new XAttribute("WebPath", (string)d["Path"]),
                            new XAttribute("OwnerEntityID", (string)d["RecordID"]), new XAttribute("OwnerEntityTypeCode", (string)d["RecordType"]),
                            new XAttribute("OwnerName", SessionCrypto.Encrypt(client, (string)owner?["Name"] ?? string.Empty)),
                            new XAttribute("OwnerIndexName", SessionCrypto.Encrypt(client, (string)owner?["IndexName"] ?? string.Empty)),
                            new XAttribute("SharedEntityID", sharedTo), new XAttribute("SharedEntityTypeCode", (string)d["RecordType"]));
                    })));
            });

            // entityType is the client's table code: the file is filed under it.
            app.MapPost("/Documents/UploadNotSharedEntityDocument", async (HttpContext c, Store store) =>
            {
                Client client = store.Client(c);
                string path = client == null ? null : SessionCrypto.Decrypt(client, Wire.Query(c, "filePath"));
                byte[] file = await Images.Decrypted(c, store);
                if (string.IsNullOrEmpty(path) || file == null)
                    return Reply(false, "The file could not be read.");
                return Save(store, Wire.Query(c, "entityId"), Wire.Query(c, "entityType"), path, null, file, Wire.Query(c, "overWriteFile"));
            });

            app.MapPost("/MyOrtho/UploadEntityDocument", async (HttpContext c, Store store) =>
            {
                byte[] file = await Images.Decrypted(c, store);
                string fileName = Wire.Query(c, "fileName");
                JsonObject shared = Images.Rows(store, "Documents").FirstOrDefault(d => Images.SameID(d["DocShareID"], Wire.Query(c, "documentShareId")));
                if (shared == null || file == null || string.IsNullOrEmpty(fileName))
                    return Reply(false, shared == null ? "No such shared document." : "The file could not be read.");
                string path = (string)shared["Path"];
                string folder = path.Contains('\\') ? path.Substring(0, path.LastIndexOf('\\') + 1) : string.Empty;
                return Save(store, (string)shared["RecordID"], (string)shared["RecordType"], folder + fileName, (string)shared["DocShareID"], file, Wire.Query(c, "overWriteFile"));
            });
        }

        static IResult Save(Store store, string recordId, string recordType, string path, string shareId, byte[] file, string overwrite)
        {
            path = path.TrimStart('\\');
            lock (store.Sync)
            {
                List<JsonObject> documents = store.Rows("Documents");
                JsonObject existing = documents.FirstOrDefault(d => Images.SameID(d["RecordID"], recordId) && string.Equals((string)d["Path"], path, StringComparison.OrdinalIgnoreCase));
                if (existing != null && !string.Equals(overwrite, bool.TrueString, StringComparison.OrdinalIgnoreCase))
                    return Reply(false, "The file " + path + " already exists.");
                documents.Remove(existing);
                JsonObject document = new JsonObject
                {
                    ["RecordID"] = recordId, ["RecordType"] = recordType, ["Path"] = path, ["DocShareID"] = shareId, ["Content"] = Convert.ToBase64String(file),
                    ["DateCreated"] = DateTime.Now.ToString("s")
                };
                documents.Add(document);
            }
            return Reply(true, string.Empty);
        }

        static IResult Reply(bool result, string message)
        {
            return Wire.Json(new RequestResponse { Result = result, Message = message });
        }

        static string Name(JsonObject document)
        {
            return ((string)document["Path"]).Split('\\').Last();
        }

        static JsonObject Document(Store store, string recordId, string path)
        {
            path = (path ?? string.Empty).TrimStart('\\');
            return Images.Rows(store, "Documents").FirstOrDefault(d => Images.SameID(d["RecordID"], recordId)
                && string.Equals(((string)d["Path"]).TrimStart('\\'), path, StringComparison.OrdinalIgnoreCase) && d["Content"] != null);
        }

        /// <summary>The entity's row, or null when no table holds it.</summary>
        static JsonObject Entity(Store store, string id)
        {
            return new[] { "Patients", "BillingParties", "Employees", "Doctors" }
                .Select(table => Images.Rows(store, table).FirstOrDefault(r => Images.SameID(r["PersonID"], id))).FirstOrDefault(r => r != null);
        }
    }
}
