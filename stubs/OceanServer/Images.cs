// Stands in for the server's Images area (notes/server.md §2.8): image layouts, capture sequences,
// descriptors, default timepoint names and ceph tracings from the seed; a patient's timepoint images
// (seeded ones drawn at run time as plain pictures, captured ones as uploaded), scaled to the size
// asked for; entity, treatment-card and signature uploads; and the face recognition of the patient
// sign-in: a model is trained on the images given for each patient with an appointment in the
// window (the patient's entity pictures and the faces added with AugmentPatientTrainingData), and a
// face is matched by the correlation of its normalised grey pixels with theirs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using MineVik.DataModel;
using MineVik.DataModel.Images;
using MineVik.Utility;
using SkiaSharp;

namespace OceanServer
{
    public static class Images
    {
        const int FaceSize = 32;
        const float FaceThreshold = 0.9f;

        /// <summary>A trained model: the faces of the patients with an appointment in its window.</summary>
        class FaceModel
        {
            public Guid JobId;
            public string[] Locations;
            public enumModelTrainingStatus Status;
            public string Message;
            public List<(JsonObject Patient, JsonObject Appointment, float[] Face)> Faces = new List<(JsonObject, JsonObject, float[])>();
        }

        static readonly ConditionalWeakTable<Store, List<FaceModel>> _Models = new ConditionalWeakTable<Store, List<FaceModel>>();

        /// <summary>A timepoint image joined to its timepoint and patient.</summary>
        record Img(JsonObject Row, JsonObject Timepoint, JsonObject Patient)
        {
            public string OtherID => Patient["patOtherID"]?.ToString();
            public short Code => short.Parse(Timepoint["Code"].ToString());
            public int Type => int.Parse(Row["ImageType"].ToString());
            public string FileName => OtherID + Code.ToString("00") + ".I" + Type.ToString("00");
        }

        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("/Images/GetImageLayouts", (Store store) => Xml(new XElement("ArrayOfImageLayout", Rows(store, "ImageLayouts").Select(l =>
                new XElement("ImageLayout", new XAttribute("Name", (string)l["Name"]), new XElement("LayoutImages", l["LayoutImages"].AsArray().Select(i =>
                    new XElement("LayoutImage", i.AsObject().Select(p => new XAttribute(p.Key, p.Value.ToString()))))))))));

            app.MapGet("/Images/GetAllCaptureSequences", (Store store) => Json(Rows(store, "ImageSequences")));
            app.MapGet("/Images/GetImageDescriptors", (Store store) => Json(Rows(store, "ImageDescriptors")));
            app.MapGet("/Images/GetDefaultTimePointNames", (Store store) => Wire.Json(Rows(store, "DefaultTimepointNames").Select(n => (string)n["Name"])));

            app.MapGet("/Images/GetImage", (HttpContext c, Store store) =>
            {
                Img img = Find(store, Wire.Query(c, "patOtherID"), Wire.Query(c, "tpCode"), Wire.Query(c, "imageType"));
                return Binary(store.Client(c), img == null ? null : Fit(Bytes(img), Int(c, "width"), Int(c, "height")));
            });

            // Body: the ImageInfo2 list asked for. Reply: each image found, scaled and encrypted,
            // as [Int16 length][file name][0][image]; one that doesn't fit an Int16 is left out
            // (the client then fetches it alone).
            app.MapPost("/Images/GetImages", async (HttpContext c, Store store) =>
            {
                Client client = store.Client(c);
                XDocument request = XDocument.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync());
                MemoryStream blob = new MemoryStream();
                foreach (XElement info in request.Descendants("ImageInfo2"))
                {
                    Img img = Find(store, (string)info.Attribute("PatientOtherID"), (string)info.Attribute("TimepointCode"), (string)info.Attribute("ImageType"));
                    byte[] image = img == null || client == null ? null : Encrypt(client, Fit(Bytes(img), Int(c, "width"), Int(c, "height")));
                    if (image == null || image.Length > short.MaxValue)
                        continue;
                    blob.Write(BitConverter.GetBytes((short)image.Length));
                    blob.Write(Encoding.ASCII.GetBytes(((string)info.Attribute("FileName") ?? img.FileName) + "\0"));
                    blob.Write(image);
                }
                return Results.Bytes(blob.ToArray(), "application/octet-stream");
            });

            app.MapGet("/Images/GetImageInfo", (HttpContext c, Store store) =>
            {
                Img img = Find(store, Wire.Query(c, "patOtherID"), Wire.Query(c, "tpCode"), Wire.Query(c, "imageType"));
                XElement info = new XElement("ImageInfo", new XAttribute("FileExists", img != null));
                if (img != null)
                    info.Add(InfoAttributes(img));
                return Xml(info);
            });

            app.MapGet("/Images/GetImageInfo3ByTimePoint", (HttpContext c, Store store) => Xml(ByTimepoint(store, Wire.Query(c, "timePointID"), "ImageInfo3")));
            app.MapGet("/Images/GetImageInfoByTimePoint", (HttpContext c, Store store) => Xml(ByTimepoint(store, Wire.Query(c, "timePointID"), "ImageInfo2")));

            app.MapGet("/Images/GetImageCephData", (HttpContext c, Store store) =>
            {
                (Img img, JsonObject tracing) = Tracing(c, store);
                if (tracing == null)
                    return Wire.Text(string.Empty);
                JsonArray measurements = tracing["Measurements"].AsArray();
                return Xml(new XElement("CephData", new XAttribute("PatientOtherID", img.OtherID), new XAttribute("TimepointCode", img.Code), new XAttribute("ImageType", img.Type),
                    new XAttribute("ImageHeight", tracing["ImageHeight"]), new XAttribute("ImageWidth", tracing["ImageWidth"]), new XAttribute("AnalysisName", tracing["AnalysisName"]),
                    new XElement("Measurements", measurements.Select((m, i) => Measurement(m.AsObject(), i + 1, true))),
                    XElement.Parse((string)tracing["Svg"])));
            });

            // The tracing's measurements, each group headed by an item of its name.
            app.MapGet("/Images/GetImageCephMeasurements", (HttpContext c, Store store) =>
            {
                (Img img, JsonObject tracing) = Tracing(c, store);
                if (tracing == null)
                    return Wire.Text(string.Empty);
                List<JsonObject> measurements = tracing["Measurements"].AsArray().Select(m => m.AsObject()).ToList();
                return Xml(new XElement("ArrayOfCephMeasurementItem", measurements.GroupBy(m => (string)m["Group"]).SelectMany(g =>
                    new[] { new XElement("CephMeasurementItem", new XAttribute("IsGroupHeader", true), new XAttribute("Text", g.Key)) }.Concat(g.Select(m =>
                        new XElement("CephMeasurementItem", new XAttribute("HasSufficientLandmarks", true), new XAttribute("IsGroupHeader", false), new XAttribute("IsSummaryItem", false),
                            new XAttribute("Norm", m["Norm"]), new XAttribute("StdDev", m["StdDev"]), new XAttribute("Text", m["Text"]), new XAttribute("GroupHeader", g.Key),
                            Measurement(m, measurements.IndexOf(m) + 1, false),
                            new XElement("Entries", new XElement("CephMeasurementItemEntry", new XAttribute("Color", m["Color"] ?? "#000000"), new XAttribute("DevNorm", DevNorm(m)),
                                new XAttribute("TpId", img.Timepoint["TimepointID"]), new XAttribute("Value", m["Value"])))))))));
            });

            app.MapGet("/Images/GetEntityDefaultImage", (HttpContext c, Store store) =>
            {
                JsonObject image;
                lock (store.Sync)
                    image = store.Rows("EntityImages").LastOrDefault(i => (bool)i["IsDefault"] && SameID(i["EntityID"], Wire.Query(c, "entityID")));
                return Binary(store.Client(c), image == null ? null : Fit(image["Bytes"].GetValue<byte[]>(), Int(c, "width"), Int(c, "height")));
            });

            app.MapPost("/Images/SetEntityDefaultImage", (HttpContext c, Store store) => SetEntityImage(c, store, true));
            app.MapPost("/Images/SetEntityImage", (HttpContext c, Store store) => SetEntityImage(c, store, false));

            app.MapPost("/Images/SetTxCardImage", async (HttpContext c, Store store) => Wire.Xml(Add(store, "TxCardImages", await Decrypted(c, store), new JsonObject
            {
                ["LocationID"] = Wire.Query(c, "locationID"), ["EmployeeID"] = Wire.Query(c, "employeeID"), ["RecID"] = Wire.Query(c, "recID")
            })));

            app.MapPost("/Images/SignatureCapture", async (HttpContext c, Store store) => Wire.Xml(Add(store, "Signatures", await Decrypted(c, store), new JsonObject
            {
                ["EmployeeID"] = (string)store.Client(c)?.Employee?["PersonID"]
            })));

            app.MapGet("/Images/GetToothChartImageForTreatmentCardEntry", (HttpContext c, Store store) => ToothChart(c, store));
            app.MapGet("/Images/GetToothChartImageForTreatmentCardEntry2", (HttpContext c, Store store) => ToothChart(c, store));

            // A new timepoint takes the patient's next code.
            app.MapGet("/Images/AddTimePoint", (HttpContext c, Store store) =>
            {
                JsonObject patient = Patient(store, Wire.Query(c, "patId"));
                if (patient == null || !DateTime.TryParse(Wire.Query(c, "tpDate"), out DateTime date))
                    return Wire.Text(string.Empty);
                PatientTimepoint timepoint = new PatientTimepoint { TpId = Guid.NewGuid(), TpDescription = Wire.Query(c, "tpName"), TpDateTime = date };
                lock (store.Sync)
                {
                    List<JsonObject> timepoints = store.Rows("Timepoints");
                    short code = (short)(timepoints.Where(t => SameID(t["PatientID"], (string)patient["PersonID"])).Select(t => short.Parse(t["Code"].ToString())).DefaultIfEmpty((short)0).Max() + 1);
                    timepoint.TpCode = code.ToString();
                    timepoints.Add(new JsonObject
                    {
                        ["PatientID"] = (string)patient["PersonID"], ["TimepointID"] = timepoint.TpId.ToString("B").ToUpper(), ["Code"] = timepoint.TpCode,
                        ["Description"] = timepoint.TpDescription, ["DateTime"] = date.ToString("s")
                    });
                }
                return Wire.Json(timepoint);
            });

            // Body: the image, plain. It replaces the timepoint's image of that type.
            app.MapPost("/Images/SetTimePointImage", async (HttpContext c, Store store) =>
            {
                byte[] image = await Body(c);
                if (image.Length == 0 || !int.TryParse(Wire.Query(c, "imageTypeCode"), out int type))
                    return Wire.Json(false);
                lock (store.Sync)
                {
                    JsonObject timepoint = store.Rows("Timepoints").FirstOrDefault(t => SameID(t["TimepointID"], Wire.Query(c, "tpId")) && SameID(t["PatientID"], Wire.Query(c, "patId")));
                    if (timepoint == null)
                        return Wire.Json(false);
                    List<JsonObject> images = store.Rows("TimepointImages");
                    images.RemoveAll(i => SameID(i["TimepointID"], (string)timepoint["TimepointID"]) && int.Parse(i["ImageType"].ToString()) == type);
                    images.Add(new JsonObject { ["TimepointID"] = (string)timepoint["TimepointID"], ["ImageType"] = type, ["Bytes"] = JsonValue.Create(image), ["DateCreated"] = DateTime.Now.ToString("s") });
                }
                return Wire.Json(true);
            });

            app.MapGet("/Images/StartModelTraining", (HttpContext c, Store store) =>
            {
                DateTime day = DateTime.SpecifyKind(DateTime.Parse(Wire.Query(c, "scheduleDay")), DateTimeKind.Utc).ToLocalTime();
                FaceModel model = new FaceModel { JobId = Guid.NewGuid(), Locations = Ids(Wire.Query(c, "locationIds")), Status = enumModelTrainingStatus.Started, Message = "Training" };
                DateTime from = day.AddHours(-Int(c, "hoursBefore")), to = day.AddDays(1).AddHours(Int(c, "hoursAfter"));
                List<FaceModel> models = _Models.GetValue(store, s => new List<FaceModel>());
                lock (models)
                    models.Add(model);
                // A job run in the background is answered as started, however soon it ends.
                ResponseMessage started = Status(model);
                Task training = Task.Run(() => Train(store, model, from, to));
                if (bool.TryParse(Wire.Query(c, "runBackgoundThread"), out bool background) && background)
                    return Wire.Json(started);
                training.Wait();
                return Wire.Json(Status(model));
            });

            app.MapGet("/Images/GetBackGroundJobStatus", (HttpContext c, Store store) =>
            {
                List<FaceModel> models = _Models.GetValue(store, s => new List<FaceModel>());
                FaceModel model;
                lock (models)
                    model = models.FirstOrDefault(m => Guid.TryParse(Wire.Query(c, "jobId"), out Guid id) && m.JobId == id);
                return Wire.Json(model == null ? new ResponseMessage { TrainingStatus = enumModelTrainingStatus.Failed, Message = "No such job" } : Status(model));
            });

            // Body: a face of the patient, plain; it is used from the next training on.
            app.MapPost("/Images/AugmentPatientTrainingData", async (HttpContext c, Store store) =>
            {
                byte[] image = await Body(c);
                JsonObject patient = Patient(store, Wire.Query(c, "patId"));
                if (patient == null || Face(image) == null)
                    return Wire.Json(false);
                lock (store.Sync)
                    store.Rows("FaceTrainingImages").Add(new JsonObject { ["PatientID"] = (string)patient["PersonID"], ["Bytes"] = JsonValue.Create(image) });
                return Wire.Json(true);
            });

            // The latest trained model for the locations names the patient whose face is most
            // like this one, when it is alike enough; otherwise nobody.
            app.MapPost("/Images/RecognizePatient", async (HttpContext c, Store store) =>
            {
                float[] face = Face(await Body(c));
                string[] locations = Ids(Wire.Query(c, "locationIds"));
                List<FaceModel> models = _Models.GetValue(store, s => new List<FaceModel>());
                FaceModel model;
                lock (models)
                    model = models.LastOrDefault(m => m.Status == enumModelTrainingStatus.Completed && m.Locations.Intersect(locations).Any());
                FaceRecognitionResult result = new FaceRecognitionResult();
                var best = face == null || model == null ? default : model.Faces.Select(f => (f.Patient, f.Appointment, Score: Similarity(face, f.Face))).MaxBy(f => f.Score);
                if (best.Patient != null && best.Score >= FaceThreshold)
                {
                    result.PatId = Guid.Parse((string)best.Patient["PersonID"]);
                    result.PatName = (string)best.Patient["Name"];
                    result.AppointmentId = Guid.Parse((string)best.Appointment["AppointmentID"]);
                }
                return Wire.Json(result);
            });
        }

        /// <summary>
        /// Reads the faces of the patients with an appointment at the model's locations between
        /// from and to: their entity pictures and their added training faces.
        /// </summary>
        static void Train(Store store, FaceModel model, DateTime from, DateTime to)
        {
            lock (store.Sync)
            {
                foreach (JsonObject appointment in store.Rows("Appointments").Where(a => model.Locations.Any(l => SameID(a["LocationID"], l))
                    && DateTime.Parse((string)a["Start"]) is DateTime start && start >= from && start < to).OrderBy(a => (string)a["Start"]))
                {
                    JsonObject patient = Patient(store, (string)appointment["PatientID"]);
                    if (patient == null || model.Faces.Any(f => f.Patient == patient))
                        continue;
                    IEnumerable<JsonObject> images = store.Rows("EntityImages").Where(i => SameID(i["EntityID"], (string)patient["PersonID"]))
                        .Concat(store.Rows("FaceTrainingImages").Where(i => SameID(i["PatientID"], (string)patient["PersonID"])));
                    foreach (float[] face in images.Select(i => Face(i["Bytes"].GetValue<byte[]>())).Where(f => f != null))
                        model.Faces.Add((patient, appointment, face));
                }
            }
            int patients = model.Faces.Select(f => f.Patient).Distinct().Count();
            model.Message = patients == 0 ? "No training images for the patients of this schedule" : "Trained on " + model.Faces.Count + " images of " + patients + " patients";
            model.Status = patients == 0 ? enumModelTrainingStatus.Failed : enumModelTrainingStatus.Completed;
        }

        static ResponseMessage Status(FaceModel model)
        {
            return new ResponseMessage { JobId = model.JobId, TrainingStatus = model.Status, Message = model.Message };
        }

        /// <summary>The image's grey levels at 32x32, scaled to mean 0 and deviation 1; null when it is no picture.</summary>
        static float[] Face(byte[] image)
        {
            using SKBitmap bitmap = Decode(image);
            using SKBitmap small = bitmap?.Resize(new SKImageInfo(FaceSize, FaceSize), SKFilterQuality.Medium);
            if (small == null)
                return null;
            float[] grey = new float[FaceSize * FaceSize];
            for (int i = 0; i < grey.Length; i++)
            {
                SKColor pixel = small.GetPixel(i % FaceSize, i / FaceSize);
                grey[i] = 0.299f * pixel.Red + 0.587f * pixel.Green + 0.114f * pixel.Blue;
            }
            float mean = grey.Average();
            float deviation = MathF.Sqrt(grey.Sum(g => (g - mean) * (g - mean)) / grey.Length);
            return grey.Select(g => deviation < 1e-3f ? 0 : (g - mean) / deviation).ToArray();
        }

        static float Similarity(float[] a, float[] b)
        {
            return a.Zip(b, (x, y) => x * y).Sum() / a.Length;
        }

        static async Task<IResult> SetEntityImage(HttpContext c, Store store, bool isDefault)
        {
            return Wire.Xml(Add(store, "EntityImages", await Decrypted(c, store), new JsonObject
            {
                ["EntityID"] = Wire.Query(c, "entityID"), ["EntityType"] = Int(c, "entityType"), ["IsDefault"] = isDefault
            }));
        }

        /// <summary>Stores an uploaded image with its owner's columns; false when there is none.</summary>
        static bool Add(Store store, string table, byte[] image, JsonObject row)
        {
            if (image == null || image.Length == 0)
                return false;
            row["Bytes"] = JsonValue.Create(image);
            row["DateCreated"] = DateTime.Now.ToString("s");
            lock (store.Sync)
                store.Rows(table).Add(row);
            return true;
        }

        /// <summary>
        /// The entry's tooth chart, drawn at the size asked for in its view (a primary chart has 10
        /// teeth an arch, the others 16); nothing for an unknown entry.
        /// </summary>
        static IResult ToothChart(HttpContext c, Store store)
        {
            bool known;
            lock (store.Sync)
                known = store.Tables.Values.SelectMany(t => t).Any(r => SameID(r["ptceID"], Wire.Query(c, "ptceID")));
            if (!known)
                return Results.Bytes(Array.Empty<byte>(), "application/octet-stream");
            JsonObject view = Rows(store, "ToothChartViews").FirstOrDefault(v => SameID(v["ToothChartViewID"], Wire.Query(c, "toothChartViewId")));
            int teeth = (string)view?["ToothChartViewName"] == "Primary" ? 10 : 16;
            int width = Math.Max(Int(c, "width"), 64), height = Math.Max(Int(c, "height"), 32);
            using SKBitmap bitmap = new SKBitmap(width, height);
            using SKCanvas canvas = new SKCanvas(bitmap);
            using SKPaint paint = new SKPaint { Color = SKColors.Gray, Style = SKPaintStyle.Stroke, IsAntialias = true };
            canvas.Clear(SKColors.White);
            float w = (float)width / teeth, h = height / 2f;
            for (int tooth = 0; tooth < 2 * teeth; tooth++)
                canvas.DrawRoundRect(tooth % teeth * w + 1, tooth / teeth * h + 1, w - 2, h - 2, w / 4, w / 4, paint);
            return Results.Bytes(bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray(), "image/png");
        }

        static XElement ByTimepoint(Store store, string timepointID, string element)
        {
            return new XElement("ArrayOf" + element, AllImages(store).Where(i => SameID(i.Timepoint["TimepointID"], timepointID)).OrderBy(i => i.Type).Select(i =>
                new XElement(element, new XAttribute("FileExists", true), InfoAttributes(i),
                    new XElement("AvailableAnalyses", Analyses(store, i).Select(a => new XElement("AvailableAnalysis", new XAttribute("Name", a["AnalysisName"])))))));
        }

        static IEnumerable<XAttribute> InfoAttributes(Img img)
        {
            string created = (string)img.Row["DateCreated"] ?? img.Timepoint["DateTime"]?.ToString();
            return new[]
            {
                new XAttribute("FileName", img.FileName), new XAttribute("FileSize", Bytes(img).Length), new XAttribute("CroppedImage", false),
                new XAttribute("DateLastModified", created ?? string.Empty), new XAttribute("DateCreated", created ?? string.Empty),
                new XAttribute("PatientOtherID", img.OtherID), new XAttribute("TimepointCode", img.Code), new XAttribute("ImageType", img.Type)
            };
        }

        static IEnumerable<JsonObject> Analyses(Store store, Img img)
        {
            return Rows(store, "CephTracings").Where(t => SameID(t["TimepointID"], (string)img.Timepoint["TimepointID"]) && int.Parse(t["ImageType"].ToString()) == img.Type);
        }

        static (Img, JsonObject) Tracing(HttpContext c, Store store)
        {
            Img img = Find(store, Wire.Query(c, "patOtherID"), Wire.Query(c, "timepointCode"), Wire.Query(c, "imageType"));
            return (img, img == null ? null : Analyses(store, img).FirstOrDefault(t => (string)t["AnalysisName"] == Wire.Query(c, "analysisName")));
        }

        /// <summary>A tracing's measurement as the CephMeasurement the client reads: its label at X, Y.</summary>
        static XElement Measurement(JsonObject m, int id, bool inData)
        {
            SKColor color = SKColor.Parse((string)m["Color"] ?? "#000000");
            string text = (string)m["Text"] + " " + m["Value"];
            return new XElement(inData ? "CephMeasurement" : "Measurement", new XAttribute("ID", id), new XAttribute("RelativePositionID", 0), new XAttribute("Flags", 0),
                new XAttribute("HorizontalAlign", 0), new XAttribute("VerticalAlign", 0), new XAttribute("Description", (string)m["Description"] ?? string.Empty),
                new XAttribute("Text", inData ? text : (string)m["Text"]), new XAttribute("ToolTip", text), new XAttribute("NormValue", m["Norm"]),
                new XAttribute("MeasurementValue", m["Value"]), new XAttribute("StdDeviation", m["StdDev"]), new XAttribute("IsSummaryMeasurement", false),
                new XAttribute("NextLineDown", false), new XAttribute("ReverseWiggle", false),
                new XElement("MisarioPos", new XAttribute("X", m["X"]), new XAttribute("Y", m["Y"])),
                new XElement("RenderPos", new XAttribute("X", 0), new XAttribute("Y", 0)), new XElement("NextDownPos", new XAttribute("X", 0), new XAttribute("Y", 0)),
                new XElement("Color", new XAttribute("A", color.Alpha), new XAttribute("R", color.Red), new XAttribute("G", color.Green), new XAttribute("B", color.Blue)));
        }

        /// <summary>One star per standard deviation away from the norm.</summary>
        static string DevNorm(JsonObject m)
        {
            decimal deviation = (decimal)m["StdDev"];
            return deviation == 0 ? string.Empty : new string('*', (int)Math.Round(Math.Abs((decimal)m["Value"] - (decimal)m["Norm"]) / deviation));
        }

        static List<Img> AllImages(Store store)
        {
            lock (store.Sync)
                return store.Rows("TimepointImages").Select(i => (i, t: store.Rows("Timepoints").FirstOrDefault(t => SameID(t["TimepointID"], i["TimepointID"]?.ToString()))))
                    .Where(x => x.t != null).Select(x => new Img(x.i, x.t, Patient(store, x.t["PatientID"]?.ToString()))).Where(x => x.Patient != null).ToList();
        }

        static Img Find(Store store, string otherID, string code, string type)
        {
            return AllImages(store).FirstOrDefault(i => i.OtherID == otherID && i.Code.ToString() == code && i.Type.ToString() == type);
        }

        /// <summary>The uploaded image, or for a seeded one a plain picture in the colour of its type.</summary>
        static byte[] Bytes(Img img)
        {
            return img.Row["Bytes"]?.GetValue<byte[]>() ?? Placeholder(640, 480, img.Type);
        }

        /// <summary>The picture in the bytes; null when they hold none.</summary>
        static SKBitmap Decode(byte[] image)
        {
            using SKCodec codec = image == null || image.Length == 0 ? null : SKCodec.Create(new SKMemoryStream(image));
            return codec == null ? null : SKBitmap.Decode(codec);
        }

        public static byte[] Placeholder(int width, int height, int kind)
        {
            using SKBitmap bitmap = new SKBitmap(width, height);
            using SKCanvas canvas = new SKCanvas(bitmap);
            canvas.Clear(SKColor.FromHsl(kind * 47 % 360, 40, 60));
            return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
        }

        /// <summary>The image scaled to fit width x height; as it is when no size is asked or it is no picture.</summary>
        static byte[] Fit(byte[] image, int width, int height)
        {
            using SKBitmap bitmap = width <= 0 || height <= 0 ? null : Decode(image);
            if (bitmap == null)
                return image;
            float scale = Math.Min((float)width / bitmap.Width, (float)height / bitmap.Height);
            using SKBitmap scaled = bitmap.Resize(new SKImageInfo(Math.Max(1, (int)(bitmap.Width * scale)), Math.Max(1, (int)(bitmap.Height * scale))), SKFilterQuality.Medium);
            return scaled.Encode(SKEncodedImageFormat.Jpeg, 85).ToArray();
        }

        // ---- shared with the other areas' files ----

        public static List<JsonObject> Rows(Store store, string table)
        {
            lock (store.Sync)
                return store.Rows(table).ToList();
        }

        public static IResult Xml(XElement root)
        {
            return Results.Text(root.ToString(SaveOptions.DisableFormatting), "text/xml", Encoding.UTF8);
        }

        /// <summary>Seed rows in the model's shape, as JSON.</summary>
        static IResult Json(List<JsonObject> rows)
        {
            return Results.Text(new JsonArray(rows.Select(r => r.DeepClone()).ToArray()).ToJsonString(), "application/json", Encoding.UTF8);
        }

        /// <summary>Two ids name the same record, whatever their case and braces.</summary>
        public static bool SameID(JsonNode value, string id)
        {
            string a = value?.ToString();
            return a != null && id != null && (Store.NormalizeID(a) ?? a) == (Store.NormalizeID(id) ?? id);
        }

        public static JsonObject Patient(Store store, string id)
        {
            lock (store.Sync)
                return store.Rows("Patients").FirstOrDefault(p => SameID(p["PersonID"], id));
        }

        static string[] Ids(string list)
        {
            return (list ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        static int Int(HttpContext c, string name)
        {
            return int.TryParse(Wire.Query(c, name), out int value) ? value : 0;
        }

        public static async Task<byte[]> Body(HttpContext c)
        {
            MemoryStream body = new MemoryStream();
            await c.Request.Body.CopyToAsync(body);
            return body.ToArray();
        }

        /// <summary>The request body the client encrypted, read back; null when it can't be.</summary>
        public static async Task<byte[]> Decrypted(HttpContext c, Store store)
        {
            Client client = store.Client(c);
            byte[] body = await Body(c);
            try
            {
                return client == null || body.Length == 0 ? null : Crypto.DecryptData(SessionCrypto.Key(client.ActivationCode, client.ClientID), SessionCrypto.IV(client.ClientID), body);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static byte[] Encrypt(Client client, byte[] plain)
        {
            return Crypto.EncryptData(SessionCrypto.Key(client.ActivationCode, client.ClientID), SessionCrypto.IV(client.ClientID), plain);
        }

        /// <summary>Bytes encrypted for the session; empty when there are none.</summary>
        public static IResult Binary(Client client, byte[] plain)
        {
            return Results.Bytes(client == null || plain == null ? Array.Empty<byte>() : Encrypt(client, plain), "application/octet-stream");
        }
    }
}
