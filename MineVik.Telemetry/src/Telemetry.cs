/*
 * Turns caller telemetry records into Application Insights style JSON envelopes and posts them
 * over HTTP. AddTelemetryData casts the record by its TelemetryDataType and runs the matching
 * Process method on a pool thread. That method builds an envelope whose private payload is also
 * linked as data.baseData, so wrapper setters change what gets serialized. It then fills the
 * properties from TelemetryConfig plus the record's custom properties, serializes with
 * Newtonsoft.Json and posts through GetResponse. Build failures are logged via LogHelper and
 * rethrown, while HTTP failures come back as false.
 */
using MineVik.Telemetry.Data;
using MineVik.Telemetry.Loggers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace MineVik.Telemetry
{
    /// <summary>
    /// Trace payload; the constructor makes properties non-null, so the processor can Add into it
    /// or replace it.
    /// </summary>
    public class TraceTelemetryData : IBaseTelemetryData
    {
        [JsonProperty]
        public int ver { get; set; }
        [JsonProperty]
        public string message { get; set; }
        [JsonProperty]
        public string severityLevel { get; set; }
        [JsonProperty]
        public Dictionary<string, string> properties { get; set; }
        public TraceTelemetryData()
        {
            // Every payload constructor fixes ver at 2.
            ver = 2;
            properties = new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// One entry in an exception payload; AddException adds one entry per call, describing only the
    /// exception passed in.
    /// </summary>
    public class ExceptionItem
    {
        [JsonProperty]
        public int id { get; set; }
        [JsonProperty]
        public int outerId { get; set; }
        [JsonProperty]
        public string typeName { get; set; }
        [JsonProperty]
        public string message { get; set; }
        [JsonProperty]
        public bool hasFullStack { get; set; }
    }
    /// <summary>
    /// Exception payload; the constructor creates empty exceptions and properties so AddException
    /// can append without null checks.
    /// </summary>
    public class ExceptionTelemetryData : IBaseTelemetryData
    {
        [JsonProperty]
        public int ver { get; set; }
        [JsonProperty]
        public List<ExceptionItem> exceptions { get; set; }
        [JsonProperty]
        public Dictionary<string, string> properties { get; set; }
        public ExceptionTelemetryData()
        {
            ver = 2;
            exceptions = new List<ExceptionItem>();
            properties = new Dictionary<string, string>();
        }
    }
    /// <summary>
    /// Payload for named custom events; name stays null until EventTelemetry.Name or SetName is
    /// called.
    /// </summary>
    public class EventTelemetryData : IBaseTelemetryData
    {
        [JsonProperty]
        public int ver { get; set; }
        [JsonProperty]
        public string name { get; set; }
        [JsonProperty]
        public Dictionary<string, string> properties { get; set; }
        public EventTelemetryData()
        {
            ver = 2;
            properties = new Dictionary<string, string>();
        }
    }
    /// <summary>
    /// One metric entry; count, min, max and stDev are nullable, and with default Newtonsoft
    /// settings a null is written as JSON null.
    /// </summary>
    public class MetricItem
    {
        [JsonProperty]
        public string name { get; set; }
        [JsonProperty]
        public string kind { get; set; }
        [JsonProperty]
        public double value { get; set; }
        [JsonProperty]
        public int? count { get; set; }
        [JsonProperty]
        public double? min { get; set; }
        [JsonProperty]
        public double? max { get; set; }
        [JsonProperty]
        public double? stDev { get; set; }
    }
    /// <summary>
    /// Metric payload; metrics starts empty and MetricTelemetry.AddMetric appends to it.
    /// </summary>
    public class MetricTelemetryData : IBaseTelemetryData
    {
        [JsonProperty]
        public int ver { get; set; }
        [JsonProperty]
        public List<MetricItem> metrics { get; set; }
        [JsonProperty]
        public Dictionary<string, string> properties { get; set; }
        public MetricTelemetryData()
        {
            ver = 2;
            metrics = new List<MetricItem>();
            properties = new Dictionary<string, string>();
        }
    }
    /// <summary>
    /// Page or screen view payload; url stays null unless the caller's resource location is a
    /// well-formed URI.
    /// </summary>
    public class PageViewTelemetryData : IBaseTelemetryData
    {
        [JsonProperty]
        public int ver { get; set; }
        [JsonProperty]
        public string name { get; set; }
        [JsonProperty]
        public Uri url { get; set; }
        [JsonProperty]
        public TimeSpan duration { get; set; }
        [JsonProperty]
        public Dictionary<string, string> properties { get; set; }
        public PageViewTelemetryData()
        {
            ver = 2;
            properties = new Dictionary<string, string>();
        }
    }
    /// <summary>
    /// Envelope data section pairing a baseType string with the payload. Inside this namespace this
    /// class is found before Data.TelemetryData from the using directive, so TelemetryPostData.data
    /// refers to this type.
    /// </summary>
    public class TelemetryData
    {
        [JsonProperty]
        public string baseType { get; set; }
        /// <summary>
        /// Declared as the interface, but Newtonsoft.Json writes the members of the runtime object
        /// stored here, such as EventTelemetryData.
        /// </summary>
        [JsonProperty]
        public IBaseTelemetryData baseData { get; set; }

    }
    /// <summary>
    /// Serialized envelope fields are name, time, iKey, tags and data; the subclasses' wrapper
    /// properties are JsonIgnore and only route values into the payload.
    /// </summary>
    public abstract class TelemetryPostData
    {
        [JsonProperty]
        public string name { get; set; }
        [JsonProperty]
        public DateTime time { get; set; }
        [JsonProperty]
        public string iKey { get; set; }
        /// <summary>
        /// Private, but the JsonProperty attribute still makes Newtonsoft.Json include it.
        /// </summary>
        [JsonProperty]
        private Dictionary<string, string> tags { get; set; }
        [JsonProperty]
        public TelemetryData data { get; set; }

        /// <summary>
        /// time is captured when the envelope is built, not when it is posted. The six tag keys are
        /// added with null values, which serialize as JSON nulls.
        /// </summary>
        public TelemetryPostData()
        {
            time = DateTime.UtcNow;
            tags = new Dictionary<string, string>();
            tags.Add("ai.cloud.roleInstance", null);
            tags.Add("ai.operation.id", null);
            tags.Add("ai.operation.name", null);
            tags.Add("ai.internal.sdkVersion", null);
            tags.Add("ai.internal.nodeName", null);
            tags.Add("ai.operation.parentId", null);

            // Created here so each subclass constructor, which runs after base(), can set baseType
            // and baseData on it.
            data = new TelemetryData();
        }
    }

    /// <summary>
    /// Custom event envelope: name AppEvents with baseType EventData.
    /// </summary>
    public class EventTelemetry : TelemetryPostData
    {
        /// <summary>
        /// Same object as data.baseData, so writes through this field show up in the serialized
        /// output.
        /// </summary>
        [JsonIgnore]
        private EventTelemetryData base_data;

        /// <summary>
        /// The setter swaps the dictionary the payload serializes, so anything added to the old one
        /// is lost; the processor assigns it before adding custom properties.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> Properties
        {
            get
            {
                return base_data.properties;
            }
            set
            {
                base_data.properties = value;
            }
        }

        [JsonIgnore]
        public string Name
        {
            set
            {
                base_data.name = value;
            }
        }
        /// <summary>
        /// Write-only alias for iKey; the processor assigns iKey directly.
        /// </summary>
        [JsonIgnore]
        public string Key
        {
            set
            {
                this.iKey = value;
            }
        }
        /// <summary>
        /// name, baseType and the payload class must correspond; each subclass constructor sets all
        /// three together.
        /// </summary>
        public EventTelemetry() : base()
        {
            base_data = new EventTelemetryData();
            this.name = "AppEvents";
            this.data.baseType = "EventData";
            this.data.baseData = base_data;
        }

        /// <summary>
        /// Same effect as the Name setter.
        /// </summary>
        public void SetName(string name)
        {
            base_data.name = name;
        }
    }

    /// <summary>
    /// Metric envelope: name AppMetrics with baseType MetricData.
    /// </summary>
    public class MetricTelemetry : TelemetryPostData
    {
        [JsonIgnore]
        private MetricTelemetryData base_data;

        [JsonIgnore]
        public Dictionary<string, string> Properties
        {
            get
            {
                return base_data.properties;
            }
            set
            {
                base_data.properties = value;
            }
        }
        [JsonIgnore]
        public string Key
        {
            set
            {
                this.iKey = value;
            }
        }
        public MetricTelemetry() : base()
        {
            base_data = new MetricTelemetryData();
            this.name = "AppMetrics";
            this.data.baseType = "MetricData";
            this.data.baseData = base_data;
        }

        /// <summary>
        /// Appends one entry with kind fixed to Aggregation. A non-zero valueSum replaces value:
        /// value 5 with valueSum 42 sends 42, while valueSum 0.0 sends 5. Each call adds another
        /// entry, and the processor calls it once per record.
        /// </summary>
        public void AddMetric(string name, double value, double valueSum, int? count, double? min, double? max,
           double? stdev)
        {
            double _value = value;
            if (valueSum != 0.0)
            {
                _value = valueSum;
            }
            base_data.metrics.Add(new MetricItem()
            {
                name = name,
                kind = "Aggregation",
                value = _value,
                count = count,
                min = min,
                max = max,
                stDev = stdev
            });
        }
    }
    /// <summary>
    /// Page view envelope used for screen views: name AppPageViews with baseType PageViewData.
    /// </summary>
    public class PageViewTelemetry : TelemetryPostData
    {
        [JsonIgnore]
        private PageViewTelemetryData base_data;
        [JsonIgnore]
        public Dictionary<string, string> Properties
        {
            get
            {
                return base_data.properties;
            }
            set
            {
                base_data.properties = value;
            }
        }
        [JsonIgnore]
        public string Name
        {
            set
            {
                base_data.name = value;
            }
        }
        [JsonIgnore]
        public Uri Url
        {
            set
            {
                base_data.url = value;
            }
        }
        [JsonIgnore]
        public TimeSpan Duration
        {
            set
            {
                base_data.duration = value;
            }
        }
        [JsonIgnore]
        public string Key
        {
            set
            {
                this.iKey = value;
            }
        }
        public PageViewTelemetry() : base()
        {
            base_data = new PageViewTelemetryData();
            this.name = "AppPageViews";
            this.data.baseType = "PageViewData";
            this.data.baseData = base_data;
        }
    }

    /// <summary>
    /// Exception envelope: name AppExceptions with baseType ExceptionData.
    /// </summary>
    public class ExceptionTelemetry : TelemetryPostData
    {
        [JsonIgnore]
        private ExceptionTelemetryData base_data;
        [JsonIgnore]
        public Dictionary<string, string> Properties
        {
            get
            {
                return base_data.properties;
            }
            set
            {
                base_data.properties = value;
            }
        }
        [JsonIgnore]
        public string Key
        {
            set
            {
                this.iKey = value;
            }
        }
        public ExceptionTelemetry() : base()
        {
            base_data = new ExceptionTelemetryData();
            this.name = "AppExceptions";
            this.data.baseType = "ExceptionData";
            this.data.baseData = base_data;
        }

        /// <summary>
        /// Adds one entry for ex, with its hash code as id and outerId 0, and stores its stack
        /// trace under the StackTrace key of the current properties. Properties must be assigned
        /// before this call, or a later assignment drops the stack trace. A second call, or a
        /// StackTrace key already present, makes Add throw ArgumentException; a null ex throws
        /// NullReferenceException.
        /// </summary>
        public void AddException(Exception ex)
        {
            base_data.exceptions.Add(new ExceptionItem()
            {
                id = ex.GetHashCode(),
                outerId = 0,
                typeName = ex.GetType().FullName,
                message = ex.Message,
                hasFullStack = true,
            });
            base_data.properties.Add("StackTrace", ex.StackTrace);
        }
    }

    /// <summary>
    /// Trace envelope: name AppTraces with baseType MessageData.
    /// </summary>
    public class TraceTelemetry : TelemetryPostData
    {
        [JsonIgnore]
        private TraceTelemetryData base_data;
        [JsonIgnore]
        public Dictionary<string, string> Properties
        {
            get
            {
                return base_data.properties;
            }
            set
            {
                base_data.properties = value;
            }
        }
        [JsonIgnore]
        public string Key
        {
            set
            {
                this.iKey = value;
            }
        }

        [JsonIgnore]
        public string Message
        {
            set
            {
                base_data.message = value;
            }
        }

        /// <summary>
        /// Takes the severity as text; the processor passes the enum's name.
        /// </summary>
        [JsonIgnore]
        public string SeverityLevel
        {
            set
            {
                base_data.severityLevel = value;
            }
        }
        public TraceTelemetry() : base()
        {
            base_data = new TraceTelemetryData();
            this.name = "AppTraces";
            this.data.baseType = "MessageData";
            this.data.baseData = base_data;
        }
    }


    /// <summary>
    /// Each name has an explicit value, from 0 to 21.
    /// </summary>
    public enum MyOrthoPageView
    {
        AccountCreationEmail = 0,
        AccountCreationQR = 1,
        AccountCreationDefault = 2,
        Patient = 3,
        TakePhotos = 4,
        Practice = 5,
        Faq = 6,
        Media = 7,
        News = 8,
        RateUs = 9,
        Notifications = 10,
        PatientBadge = 11,
        MyProfile = 12,
        SecureMessaging = 13,
        QrScanner = 14,
        Elastics = 15,
        Appointments = 16,
        Balance = 17,
        Photos = 18,
        Questionnaires = 19,
        Documents = 20,
        MyMedia = 21,
    }

    /// <summary>
    /// Only LightBar has an explicit value, so the rest count on as 1 (PatientGPS) through 5
    /// (AquariumMedia).
    /// </summary>
    public enum DoMoPageView
    {
        LightBar = 0,
        PatientGPS,
        MessageCenter,
        ShareImageLayout,
        TxNotes,
        AquariumMedia,
    }

    public enum MyOrthoEvents
    {
        ScheduleAppt = 0,
        RemoteSignIn = 1,
    }

    /// <summary>
    /// Stateless static pipeline; all settings come from TelemetryConfig at call time.
    /// </summary>
    public class TelemetryProcessor
    {
        /// <summary>
        /// Returns false without sending when AllowTelemetryLogging is off or the type matches no
        /// case; otherwise it returns GetResponse's result. telemetryData must be the class for
        /// telemetryDataType, for example CustomTraceTelemetry for Trace. Otherwise the cast throws
        /// InvalidCastException, which surfaces through the returned task.
        /// </summary>
        public static async Task<bool> AddTelemetryData(TelemetryDataType telemetryDataType, Object telemetryData)
        {
            bool loggedStatus = false;
            if (!TelemetryConfig.AllowTelemetryLogging)
            {
                return loggedStatus;
            }
            switch (telemetryDataType)
            {
                case TelemetryDataType.CustomEvent:
                    var customEvent = (CustomEventTelemetry)telemetryData;
                    // Task.Run moves the synchronous build and the blocking .Result wait onto a
                    // pool thread. loggedStatus is set inside the lambda and read after the await,
                    // and exceptions rethrown by the Process method surface at this await.
                    await Task.Run(() => loggedStatus = ProcessEventTelemetry(customEvent));
                    break;
                case TelemetryDataType.ScreenView:
                    var screenView = (ScreenViewTelemetry)telemetryData;
                    await Task.Run(() => loggedStatus = ProcessScreenViewTelemetry(screenView));
                    break;
                case TelemetryDataType.CustomMetric:
                    var metric = (CustomMetricTelemetry)telemetryData;
                    await Task.Run(() => loggedStatus = ProcessMetricTelemetry(metric));
                    break;
                case TelemetryDataType.Exception:
                    var ex = (CustomExceptionTelemetry)telemetryData;
                    await Task.Run(() => loggedStatus = ProcessExceptionTelemetry(ex));
                    break;
                case TelemetryDataType.Trace:
                    var trace = (CustomTraceTelemetry)telemetryData;
                    await Task.Run(() => loggedStatus = ProcessTraceTelemetry(trace));
                    break;
            }
            return loggedStatus;
        }


        /// <summary>
        /// Each Process method follows the same steps: new envelope, iKey from config, payload
        /// fields, Properties replaced by BuildAppInfoDict, custom properties added on top, then
        /// serialize and post.
        /// </summary>
        private static bool ProcessEventTelemetry(CustomEventTelemetry customEvent)
        {
            bool response = false;

            try
            {
                EventTelemetry msg = new EventTelemetry();
                {
                    msg.iKey = TelemetryConfig.InstrumentationKey;
                    msg.Name = customEvent.Name;

                    // Must precede the custom loop, because assigning Properties replaces the
                    // dictionary.
                    msg.Properties = BuildAppInfoDict();

                    //Add the other custom properties to the dict now
                    if (!IsNullOrEmpty(customEvent.CustomProperties))
                    {
                        foreach (var item in customEvent.CustomProperties)
                        {
                            // Add, not the indexer: a custom key equal to an app-info key such as
                            // UserId throws ArgumentException, which the catch logs and rethrows.
                            msg.Properties.Add(item.Key, item.Value);
                        }
                    }
                }
                var json = JsonConvert.SerializeObject(msg);
                // Blocks on the async post. new Uri throws if ApplicationInsightsRootUri is null
                // or not an absolute URI.
                response = GetResponse(new Uri(TelemetryConfig.ApplicationInsightsRootUri), json).Result;
            }
            catch (Exception ex)
            {
                // Logs the inner exception's message when there is one, else the exception's own,
                // and then rethrows so the caller of AddTelemetryData sees the failure.
                LogHelper.HandleExceptionMsg((ex.InnerException ?? ex).Message);
                throw;
            }
            return response;
        }


        private static bool ProcessMetricTelemetry(CustomMetricTelemetry metric)
        {
            bool response = false;

            try
            {
                MetricTelemetry msg = new MetricTelemetry();
                {
                    msg.iKey = TelemetryConfig.InstrumentationKey;
                    // Inside AddMetric, a non-zero ValueSum takes the place of Value.
                    msg.AddMetric(metric.Name, metric.Value, metric.ValueSum, metric.ValueCount, metric.ValueMin,
                        metric.ValueMax,
                        metric.ValueStDev);
                    msg.Properties = BuildAppInfoDict();

                    //Add the other custom properties to the dict now
                    if (!IsNullOrEmpty(metric.CustomProperties))
                    {
                        foreach (var item in metric.CustomProperties)
                        {
                            msg.Properties.Add(item.Key, item.Value);
                        }
                    }
                }
                var json = JsonConvert.SerializeObject(msg);
                response = GetResponse(new Uri(TelemetryConfig.ApplicationInsightsRootUri), json).Result;
            }
            catch (Exception ex)
            {
                LogHelper.HandleExceptionMsg((ex.InnerException ?? ex).Message);
                throw;
            }
            return response;
        }

        private static bool ProcessScreenViewTelemetry(ScreenViewTelemetry screenView)
        {
            bool response = false;

            try
            {
                PageViewTelemetry msg = new PageViewTelemetry();
                {
                    msg.iKey = TelemetryConfig.InstrumentationKey;
                    msg.Name = screenView.Name;
                    msg.Properties = BuildAppInfoDict();
                    // IsWellFormedUriString returns false for null, so a null location takes the
                    // else branch and is stored as a null ResourceLocation property.
                    if (Uri.IsWellFormedUriString(screenView.ResourceLocation, UriKind.RelativeOrAbsolute))
                    {
                        msg.Url = new Uri(screenView.ResourceLocation, UriKind.RelativeOrAbsolute);
                    }
                    else
                    {
                        // The indexer cannot throw on an existing key, but a custom property also
                        // named ResourceLocation then fails the Add below.
                        msg.Properties["ResourceLocation"] = screenView.ResourceLocation;
                    }
                    // A TimeSpan, which Newtonsoft.Json writes in its default text form, e.g. 1.5
                    // seconds as 00:00:01.5000000.
                    msg.Duration = screenView.LoadTime;

                    //Add the other custom properties to the dict now
                    if (!IsNullOrEmpty(screenView.CustomProperties))
                    {
                        foreach (var item in screenView.CustomProperties)
                        {
                            msg.Properties.Add(item.Key, item.Value);
                        }
                    }
                }
                var json = JsonConvert.SerializeObject(msg);
                response = GetResponse(new Uri(TelemetryConfig.ApplicationInsightsRootUri), json).Result;
            }
            catch (Exception ex)
            {
                LogHelper.HandleExceptionMsg((ex.InnerException ?? ex).Message);
                throw;
            }
            return response;
        }

        private static bool ProcessExceptionTelemetry(CustomExceptionTelemetry exception)
        {
            bool response = false;

            try
            {
                ExceptionTelemetry msg = new ExceptionTelemetry();
                {
                    msg.iKey = TelemetryConfig.InstrumentationKey;
                    // Set before AddException, which adds StackTrace to this dictionary.
                    msg.Properties = BuildAppInfoDict();
                    // A null Exception makes AddException throw NullReferenceException, which is
                    // logged and rethrown.
                    msg.AddException(exception.Exception);

                    //Add the other custom properties to the dict now
                    if (!IsNullOrEmpty(exception.CustomProperties))
                    {
                        foreach (var item in exception.CustomProperties)
                        {
                            msg.Properties.Add(item.Key, item.Value);
                        }
                    }
                }
                var json = JsonConvert.SerializeObject(msg);
                response = GetResponse(new Uri(TelemetryConfig.ApplicationInsightsRootUri), json).Result;
            }
            catch (Exception ex)
            {
                LogHelper.HandleExceptionMsg((ex.InnerException ?? ex).Message);
                throw;
            }
            return response;
        }

        private static bool ProcessTraceTelemetry(CustomTraceTelemetry trace)
        {
            bool response = false;

            try
            {
                TraceTelemetry msg = new TraceTelemetry();
                {
                    msg.iKey = TelemetryConfig.InstrumentationKey;
                    msg.Message = trace.Message;
                    // ToString on the nullable gives the enum name, e.g. Warning, or an empty
                    // string when SeverityLevel has no value.
                    msg.SeverityLevel = trace.SeverityLevel.ToString();
                    msg.Properties = BuildAppInfoDict();

                    //Add the other custom properties to the dict now
                    if (!IsNullOrEmpty(trace.CustomProperties))
                    {
                        foreach (var item in trace.CustomProperties)
                        {
                            msg.Properties.Add(item.Key, item.Value);
                        }
                    }
                }
                var json = JsonConvert.SerializeObject(msg);
                response = GetResponse(new Uri(TelemetryConfig.ApplicationInsightsRootUri), json).Result;
            }
            catch (Exception ex)
            {
                LogHelper.HandleExceptionMsg((ex.InnerException ?? ex).Message);
                throw;
            }
            return response;
        }

        /// <summary>
        /// True for null or zero entries, so each Process method skips the merge loop.
        /// </summary>
        private static bool IsNullOrEmpty(IDictionary<string, string> data)
        {
            return (data == null || data.Count < 1);
        }


        /// <summary>
        /// Builds the base properties containing the Practice, User, AppInfo, Device info
        /// </summary>
        /// <returns>Dictionary</returns>
        private static Dictionary<string, string> BuildAppInfoDict()
        {
            // Only non-empty config values become entries: with just UserId and DeviceOs set, the
            // result holds exactly those two keys. DeviceIp, DeviceCity, DeviceStateOrProvidence
            // and DeviceCountryRegion are not copied.
            Dictionary<string, string> properties = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(TelemetryConfig.PracticeId))
            {
                properties["PracticeId"] = TelemetryConfig.PracticeId;
            }
            if (!string.IsNullOrEmpty(TelemetryConfig.UserId))
            {
                properties["UserId"] = TelemetryConfig.UserId;
            }
            if (!string.IsNullOrEmpty(TelemetryConfig.UserName))
            {
                properties["UserName"] = TelemetryConfig.UserName;
            }
            if (!string.IsNullOrEmpty(TelemetryConfig.PubAppName))
            {
                properties["PubAppName"] = TelemetryConfig.PubAppName;
            }
            if (!string.IsNullOrEmpty(TelemetryConfig.PubAppVersion))
            {
                properties["PubAppVersion"] = TelemetryConfig.PubAppVersion;
            }
            if (!string.IsNullOrEmpty(TelemetryConfig.DeviceType))
            {
                properties["DeviceType"] = TelemetryConfig.DeviceType;
            }
            if (!string.IsNullOrEmpty(TelemetryConfig.DeviceOs))
            {
                properties["DeviceOs"] = TelemetryConfig.DeviceOs;
            }
            if (!string.IsNullOrEmpty(TelemetryConfig.DeviceOsVersion))
            {
                properties["DeviceOsVersion"] = TelemetryConfig.DeviceOsVersion;
            }
            if (!string.IsNullOrEmpty(TelemetryConfig.DeviceModel))
            {
                properties["DeviceModel"] = TelemetryConfig.DeviceModel;
            }

            return properties;
        }

        /// <summary>
        /// Posts body as UTF-8 JSON and returns true only for HTTP 200 OK. Any other status, a null
        /// response, or any exception (network, timeout, bad address) gives false, because the
        /// catch discards it.
        /// </summary>
        private static async Task<bool> GetResponse(Uri uri, string body)
        {
            bool result = false;
            try
            {
                HttpClient httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(uri.Scheme + "://" + uri.DnsSafeHost);
                var request = new HttpRequestMessage(HttpMethod.Post, uri.AbsolutePath);
                // With an empty body, the POST is sent with no content.
                if (!string.IsNullOrEmpty(body))
                {
                    request.Content = new StringContent(body,
                                                Encoding.UTF8,
                                                "application/json");//CONTENT-TYPE header
                }

                var response = await httpClient.SendAsync(request);
                if (response != null)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

    }
}
