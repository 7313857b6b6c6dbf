// Stands in for the server's Aquarium area (notes/server.md §2.4): the patient-education
// presentations (seed "AquariumPresentations") with their thumbnails, the libraries, diagnoses,
// treatments and playlists holding them (each row lists its presentation, or treatment, IDs; the
// link endpoints read those lists), the presentations shared with each patient, and the media
// files. A media source names a file this server serves under Aquarium/Media: a plain picture made
// at run time in the size asked for (for a movie too), encrypted with a key of its own (AES, IV the reversed first
// key-length characters of the file name, as the client's file cache reads it); the source carries
// the URL and that key encrypted for the session.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using MineVik.DataModel.Aquarium;
using MineVik.Utility;
using Newtonsoft.Json;

namespace OceanServer
{
    public static class Aquarium
    {
        /// <summary>The media files handed out: each one's key and presentation, by file name.</summary>
        static readonly ConcurrentDictionary<string, (byte[] Key, JsonObject Presentation, int Width, int Height)> _Media = new ConcurrentDictionary<string, (byte[], JsonObject, int, int)>();

        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("/Aquarium/GetPresentations3", (HttpContext c, Store store) => Presentations(c, store, "AquariumPresentation3", true));
            app.MapGet("/Aquarium/GetPresentations2", (HttpContext c, Store store) => Presentations(c, store, "AquariumPresentation2", true));
            app.MapGet("/Aquarium/GetThumbnailImageInfo", (HttpContext c, Store store) => Presentations(c, store, "AquariumPresentation", false));

            app.MapGet("/Aquarium/GetLibraries", (Store store) => List<AquariumLibrary>(store, "AquariumLibraries"));
            app.MapGet("/Aquarium/GetDiagnoses", (Store store) => List<AquariumDiagnosis>(store, "AquariumDiagnoses"));
            app.MapGet("/Aquarium/GetTreatments", (Store store) => List<AquariumTreatment>(store, "AquariumTreatments"));
            app.MapGet("/Aquarium/GetPlaylists", (Store store) => List<AquariumPlaylist>(store, "AquariumPlaylists"));

            app.MapGet("/Aquarium/GetLibrariesPresentations", (Store store) => Links(store, "AquariumLibraries", "PresentationIDs", "AquariumLibraryPresentation", "LibraryID", "PresentationID", null, null));
            app.MapGet("/Aquarium/GetLibraryPresentations", (HttpContext c, Store store) => Links(store, "AquariumLibraries", "PresentationIDs", "AquariumLibraryPresentation", "LibraryID", "PresentationID", Wire.Query(c, "LibraryID"), null));
            app.MapGet("/Aquarium/GetDiagnosesPresentations", (Store store) => Links(store, "AquariumDiagnoses", "PresentationIDs", "AquariumDiagnosisPresentation", "DiagnosisID", "PresentationID", null, null));
            app.MapGet("/Aquarium/GetDiagnosisPresentations", (HttpContext c, Store store) => Links(store, "AquariumDiagnoses", "PresentationIDs", "AquariumDiagnosisPresentation", "DiagnosisID", "PresentationID", Wire.Query(c, "DiagnosisID"), null));
            app.MapGet("/Aquarium/GetDiagnosesTreatments", (Store store) => Links(store, "AquariumDiagnoses", "TreatmentIDs", "AquariumDiagnosisTreatment", "DiagnosisID", "TreatmentID", null, null));
            app.MapGet("/Aquarium/GetDiagnosisTreatments", (HttpContext c, Store store) => Links(store, "AquariumDiagnoses", "TreatmentIDs", "AquariumDiagnosisTreatment", "DiagnosisID", "TreatmentID", Wire.Query(c, "DiagnosisID"), null));
            app.MapGet("/Aquarium/GetTreatmentDiagnoses", (HttpContext c, Store store) => Links(store, "AquariumDiagnoses", "TreatmentIDs", "AquariumDiagnosisTreatment", "DiagnosisID", "TreatmentID", null, Wire.Query(c, "TreatmentID")));
            app.MapGet("/Aquarium/GetTreatmentsPresentations", (Store store) => Links(store, "AquariumTreatments", "PresentationIDs", "AquariumTreatmentPresentation", "TreatmentID", "PresentationID", null, null));
            app.MapGet("/Aquarium/GetTreatmentPresentations", (HttpContext c, Store store) => Links(store, "AquariumTreatments", "PresentationIDs", "AquariumTreatmentPresentation", "TreatmentID", "PresentationID", Wire.Query(c, "TreatmentID"), null));
            app.MapGet("/Aquarium/GetPlaylistsItems", (Store store) => Links(store, "AquariumPlaylists", "PresentationIDs", "AquariumPlaylistItem", "PlaylistID", "PresentationID", null, null));
            app.MapGet("/Aquarium/GetPlaylistItems", (HttpContext c, Store store) => Links(store, "AquariumPlaylists", "PresentationIDs", "AquariumPlaylistItem", "PlaylistID", "PresentationID", Wire.Query(c, "PlaylistID"), null));

            app.MapGet("/Aquarium/GetSharedPresentationIdsByPatient", (HttpContext c, Store store) =>
            {
                lock (store.Sync)
                    return Wire.Json(Shared(store, Wire.Query(c, "patientId")).Select(s => (string)s["PresentationID"]).ToArray());
            });

            // The patient's shared presentations become the ones sent, in the order sent; those
            // kept keep when they were shared and viewed.
            app.MapPost("/Aquarium/SetSharedPresentationsForPatient", async (HttpContext c, Store store) =>
            {
                string patientId = Wire.Query(c, "patientId");
                string[] ids = JsonConvert.DeserializeObject<string[]>(await Rows.Body(c)) ?? new string[0];
                lock (store.Sync)
                {
                    if (Images.Patient(store, patientId) == null)
                        return Wire.Json(false);
                    List<JsonObject> shared = store.Rows("AquariumShared");
                    List<JsonObject> before = Shared(store, patientId);
                    shared.RemoveAll(before.Contains);
                    shared.AddRange(ids.Select(id => before.FirstOrDefault(s => Rows.Same(s["PresentationID"], id))
                        ?? new JsonObject { ["PatientID"] = patientId, ["PresentationID"] = id, ["Shared"] = DateTime.Now.ToString("s") }));
                    return Wire.Json(true);
                }
            });

            app.MapGet("/Aquarium/PatientViewedSharedPresentation", (HttpContext c, Store store) =>
            {
                lock (store.Sync)
                {
                    JsonObject shared = Shared(store, Wire.Query(c, "patientId")).FirstOrDefault(s => Rows.Same(s["PresentationID"], Wire.Query(c, "presentationId")));
                    if (shared != null)
                        shared["Viewed"] = DateTime.Now.ToString("s");
                    return Wire.Json(shared != null);
                }
            });

            // One source per presentation and size: the file named after both.
            app.MapGet("/Aquarium/GetMediaFileSource", (HttpContext c, Store store) =>
            {
                string name = Wire.Query(c, "mediaFileName");
                JsonObject presentation;
                lock (store.Sync)
                    presentation = store.Rows("AquariumPresentations").FirstOrDefault(p => (int)p["MediaType"] == int.Parse(Wire.Query(c, "mediaType"))
                        && string.Equals(Path.GetFileNameWithoutExtension((string)p["MediaFileName"]), name, StringComparison.OrdinalIgnoreCase));
                List<AquariumMediaFileSource> sources = new List<AquariumMediaFileSource>();
                if (presentation != null)
                {
                    Client client = store.Client(c);
                    int width = int.Parse(Wire.Query(c, "width")), height = int.Parse(Wire.Query(c, "height"));
                    string file = name + "_" + width + "x" + height + Path.GetExtension((string)presentation["MediaFileName"]);
                    byte[] key = _Media.GetOrAdd(file, f => (RandomNumberGenerator.GetBytes(16), presentation, width, height)).Key;
                    sources.Add(new AquariumMediaFileSource
                    {
                        Name = file, SourceType = 0, Width = width, Height = height, CompatibleOS = int.Parse(Wire.Query(c, "clientOS")),
                        URL = SessionCrypto.Encrypt(client, c.Request.Scheme + "://" + c.Request.Host + Program.BasePath + "/Aquarium/Media/" + Uri.EscapeDataString(file)),
                        KeyCode = Convert.ToBase64String(Images.Encrypt(client, key))
                    });
                }
                return Wire.Xml(sources);
            });

            // The media file itself: fetched by URL with no session, so it is encrypted with its
            // own key.
            app.MapGet("/Aquarium/Media/{file}", (string file) =>
            {
                if (!_Media.TryGetValue(file, out var media))
                    return Results.NotFound();
                byte[] iv = Encoding.UTF8.GetBytes(file.Substring(0, media.Key.Length));
                Array.Reverse(iv);
                return Results.Bytes(Crypto.EncryptData(media.Key, iv, Images.Placeholder(media.Width, media.Height, (int)media.Presentation["Index"])), "application/octet-stream");
            });

            app.MapGet("/Aquarium/GetWatermarkName", (Store store) => Wire.Text((string)store.Server["WatermarkName"] ?? string.Empty));

            // Custom content is kept by the client as it comes.
            app.MapGet("/Aquarium/GetCustomMediaFile", (HttpContext c, Store store) =>
            {
                JsonObject presentation;
                lock (store.Sync)
                    presentation = store.Rows("AquariumPresentations").FirstOrDefault(p => (bool?)p["IsCustomContent"] == true
                        && string.Equals((string)p["MediaFileName"], Wire.Query(c, "mediaFileName"), StringComparison.OrdinalIgnoreCase));
                return presentation == null ? Results.NotFound() : Results.Bytes(Images.Placeholder(640, 480, (int)presentation["Index"]), "application/octet-stream");
            });
        }

        /// <summary>
        /// The presentations, their dates when they were added (seed Day/Time): all of them with
        /// the thumbnails changed since the client's last refresh, or (thumbnail info) only the
        /// ones whose thumbnail changed.
        /// </summary>
        static IResult Presentations(HttpContext c, Store store, string element, bool thumbnails)
        {
            DateTime since = Rows.Date(Wire.Query(c, "LastThumbnailRefreshDate"));
            lock (store.Sync)
                return Images.Xml(new XElement("ArrayOf" + element, store.Rows("AquariumPresentations")
                    .Where(p => thumbnails || Rows.Date(p["Start"]) > since)
                    .Select(p =>
                    {
                        XElement x = Rows.Element(element, p);
                        foreach (string date in new[] { "DateAdded", "MediaFileLastModified", "ThumbImageLastModified" })
                            x.SetAttributeValue(date, p["Start"]);
                        if (thumbnails && Rows.Date(p["Start"]) > since)
                            x.Add(new XElement("ThumbImage", Convert.ToBase64String(Images.Placeholder(160, 120, (int)p["Index"]))));
                        return x;
                    })));
        }

        /// <summary>The rows of a table in the model's own XML (diagnoses and treatments with their ID lists).</summary>
        static IResult List<T>(Store store, string table)
        {
            lock (store.Sync)
                return Wire.Xml(store.Rows(table).Select(Rows.As<T>).ToList());
        }

        /// <summary>
        /// The links the rows of a table hold in one of their ID lists, as (owner, linked) pairs,
        /// optionally of one owner or one linked record; playlist items with their place and
        /// presentation's description.
        /// </summary>
        static IResult Links(Store store, string table, string list, string element, string owner, string linked, string ownerId, string linkedId)
        {
            lock (store.Sync)
                return Images.Xml(new XElement("ArrayOf" + element, store.Rows(table)
                    .Where(r => ownerId == null || Rows.Same(r["ID"], ownerId))
                    .SelectMany(r => (r[list]?.AsArray() ?? new JsonArray()).Select((id, i) => new XElement(element,
                        new XAttribute(owner, r["ID"]), new XAttribute(linked, id), new XAttribute("Index", i),
                        element == "AquariumPlaylistItem" ? new XAttribute("Description", store.Rows("AquariumPresentations").First(p => Rows.Same(p["ID"], (string)id))["Description"]) : null)))
                    .Where(x => linkedId == null || Rows.Same((string)x.Attribute(linked), linkedId))));
        }

        static List<JsonObject> Shared(Store store, string patientId)
        {
            return store.Rows("AquariumShared").Where(s => Rows.Same(s["PatientID"], patientId)).ToList();
        }
    }
}
