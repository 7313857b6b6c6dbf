/*
 * Sends HTTP requests to a configured server and reads the replies as strings or bytes. It also
 * keeps running traffic counts, optional timing logs and the server's reported version for feature
 * checks. The short overloads of GetResponseString and GetResponseBinary call RefreshTokenCheck,
 * start the shared stopwatch and delegate to a fuller overload. That overload builds the request
 * through GetResponse, reads the body in chunks through GetResponseBodyStream, passes the reply
 * headers to LoadHeaders and hands the outcome to a Retry hook, whose return value becomes the
 * result. The hooks are virtual and empty here, so subclasses can override them. Errors go to
 * ExceptionHandler instead of being thrown, so callers see null or empty results.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.IO;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Settings;
using MineVik.Utility;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using Debug = MineVik.Utility.Debug;

namespace MineVik.Data.Ocean
{
    public abstract class OceanBase : IDisposable
    {
        /// <summary>
        /// Default wait handed to WithTimeout when a caller gives none; IMAGE_TIMEOUT is six times
        /// larger (180000 against 30000) for callers that pass it to a timeout parameter.
        /// </summary>
        public const int DEFAULT_TIMEOUT = 30000;
        public const int IMAGE_TIMEOUT = 180000;

        /// <summary>
        /// Size of the derived symmetric key; SymmetricKey divides it by 8, so 128 bits gives a
        /// 16-byte key.
        /// </summary>
        private const int KEY_SIZE_BITS = 128;
        /// <summary>
        /// Number of bytes asked for on each Read in GetResponseBodyStream; one buffer of this size
        /// is allocated for each response read.
        /// </summary>
        private int _BufferSize = 8192;
        /// <summary>
        /// Running total for outgoing traffic: URL lengths, plus the character count of string
        /// bodies. Nothing in this class resets it.
        /// </summary>
        private long _BytesSent = 0;
        /// <summary>
        /// Running total for incoming traffic: the trimmed header text length from GetResponse plus
        /// every body byte read in GetResponseBodyStream.
        /// </summary>
        private long _BytesReceived = 0;
        private Server _Server = null;
        /// <summary>
        /// Cached derived key. An empty array means the key has not been derived yet, which makes
        /// the next read of SymmetricKey derive it.
        /// </summary>
        private byte[] _SymmetricKey = new Byte[0];
        /// <summary>
        /// Last known service version. GetVersion sets it when the reply is not empty, the Version
        /// setter sets it directly, and FeatureSupported reads it.
        /// </summary>
        private WebServiceVersion _Version = default(WebServiceVersion);
        /// <summary>
        /// Activation key the cached key was derived from; each read of SymmetricKey compares it
        /// with the server's current key.
        /// </summary>
        private string _LastActivationKey = string.Empty;


        #region "Global Public Variables"

        /// <summary>
        /// Used to log requests for performance monitoring
        /// </summary>
        /// <value>The log delegate.</value>
        public WriteLine LogDelegate { get; set; }

        /// <summary>
        /// used to log stats for each request when the log delegate is set.
        /// </summary>
        private Stopwatch _StopWatch;

        /// <summary>
        /// A change only affects responses read afterwards, because GetResponseBodyStream allocates
        /// its buffer on each call.
        /// </summary>
        public int BufferSize
        {
            get { return _BufferSize; }
            set { _BufferSize = value; }
        }

        
        /// <summary>
        /// Assigning this directly lets FeatureSupported work without a call to GetVersion.
        /// </summary>
        public WebServiceVersion Version
        {
            get { return _Version; }
            set { _Version = value; }
        }

        public long BytesSent
        {
            get { return _BytesSent; }
        }

        public long BytesReceived
        {
            get { return _BytesReceived; }
        }

        public string BaseURL
        {
            get
            {
                if (Server.DirectConnectWebApi)
                {
                    string ServerURL = Server.GetUri().ToString();
                    ServerURL = ServerURL.Substring(0, ServerURL.Length - 1);
                    return ServerURL;
                }
                else
                { 
                    return Server.GetUri().ToString();
                }
            }
        }

        public Server Server
        {
            get { return _Server; }
            // Replacing the server clears the cached key, so SymmetricKey derives a new one from
            // the new server's client ID and activation key.
            set
            {
                _Server = value;
                _SymmetricKey = new Byte[0];
            }
        }

        public bool IsActivated
        {
            // True only when ClientID and ActivationKey are both non-null and non-empty. ClientID
            // reads as empty without a server, so the first test fails and ActivationKey is never
            // read.
            get { return ClientID != null && ClientID.Length > 0 && ActivationKey != null && ActivationKey.Length > 0; }
        }

        public string ActivationKey
        {
            get
            {
                // Read from the server on every access, so it reflects changes made on the Server
                // object without a new assignment.
                return Server.ActivationKey;
            }
        }

        public string ClientID
        {
            get 
            {
                if (Server != null)
                {
                    return Server.ClientID;             
                }
                // Returning empty rather than null when no server is set is what lets IsActivated
                // stop at its first check.
                return string.Empty;
            }
        }

        public Byte[] SymmetricKey
        {
            get
            {
                //Create the symmteric layer.  It is recreated whenever the activation key changes.
                if (_SymmetricKey == null || _SymmetricKey.Length == 0 || _LastActivationKey != Server.ActivationKey)
                {
                    // The salt is the UTF-8 bytes of the client ID after it passes through
                    // DataHelpers.InsertGUID and is upper-cased.
                    byte[] ClientIDBytes = Encoding.UTF8.GetBytes(DataHelpers.InsertGUID(Server.ClientID).ToUpper());

                    // Uses SHA1 with 1024 iterations over the upper-cased activation key. The same
                    // key, client ID and count always give the same bytes, so deriving again after
                    // the cache is cleared gives the same key.
                    var pdb = new PasswordDeriveBytes(Server.ActivationKey.ToUpper(), ClientIDBytes,
                     "SHA1", 1024);

                    // 128 / 8 = 16 bytes are taken from the derivation.
                    _SymmetricKey = pdb.GetBytes(KEY_SIZE_BITS / 8);
                    // Recording the key used here is what lets later reads skip derivation until
                    // Server.ActivationKey changes.
                    _LastActivationKey = Server.ActivationKey;
                }
                return _SymmetricKey;
            }
        }

        #endregion

        /// <summary>
        /// Stores the server without clearing the key, which is still the empty initial array.
        /// Errors during setup go to ExceptionHandler instead of failing construction.
        /// </summary>
        public OceanBase(Server server)
        {
            try
            {
                _Server = server;
                _StopWatch = new Stopwatch();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>Start performance tracking by start the stopwatch.</summary>
        private void LogStart()
        {
            // The stopwatch runs only while a log delegate is attached; without one, LogEnd does
            // nothing either.
            if (LogDelegate != null)
            {
                _StopWatch.Start();
            }
        }

        /// <summary>Stop performance tracking by stopping the stopwatch and calling the log delegate.</summary>
        private void LogEnd(Uri uri)
        {
            if (LogDelegate != null)
            {
                _StopWatch.Stop();
                // The tag is the elapsed milliseconds and the message is the path and query
                // without its leading slash. For example, "/WebServiceInfo/GetVersion" is logged
                // as "WebServiceInfo/GetVersion".
                LogDelegate(_StopWatch.ElapsedMilliseconds.ToString(), uri.PathAndQuery.Substring(1));
                // Reset after each log entry so the next request is timed from zero rather than
                // added on top.
                _StopWatch.Reset();
            }
        }

        /// <summary>
        /// provides a hook for an event handler to fire before a request.
        /// </summary>
        public virtual void RefreshTokenCheck()
        {
        }

        /// <summary>
        /// Provides a hook for saving headers data.
        /// </summary>
        public virtual void SaveHeaders(WebHeaderCollection headers)
        {
        }

        /// <summary>
        /// Provides a hook for loading headers.
        /// </summary>
        public virtual void LoadHeaders(WebHeaderCollection headers)
        {
        }

        /// <summary>
        /// Last step of GetResponseBinary, called even after a failure. nullResponse says whether
        /// GetResponse produced no response, and the array returned here replaces the result. The
        /// base returns the body unchanged.
        /// </summary>
        public virtual byte[] RetryGetResponseBinary(bool nullResponse, bool retry, byte[] responseBody, Uri uri, string method, string body, OceanProgressCallback progressCallback, string contentType)
        {
            return responseBody;
        }

        /// <summary>
        /// Last step of the method-and-string-body overload of GetResponseString. It receives every
        /// argument used for the request, and its result becomes the returned body; the base
        /// returns the body as received.
        /// </summary>
        public virtual Task<string> RetryGetResponseString(bool nullResponse, bool retry, string responseBody, Uri uri, string method, string body, OceanProgressCallback progressCallback, string contentType)
        {
            return Task.FromResult(responseBody);
        }

        /// <summary>
        /// Same role for the byte-array POST overload, which passes a timeout in place of a method
        /// and content type.
        /// </summary>
        public virtual Task<string> RetryGetResponseString(bool nullResponse, bool retry, string responseBody, Uri uri, byte[] body, OceanProgressCallback progressCallback, int timeout)
        {
            return Task.FromResult(responseBody);
        }

        /// <summary>
        /// POSTs the string body with the content type picked by XMLorJSON and reports read
        /// progress to the callback.
        /// </summary>
        public string GetResponseString(Uri uri, string body, OceanProgressCallback progressCallback)
        {
            string ret = string.Empty;
            RefreshTokenCheck();
            LogStart();
            // Blocks on .Result, so the calling thread waits for the request, the body read and
            // the retry hook.
            ret = GetResponseString(uri, "POST", body, true, progressCallback, XMLorJSON()).Result;
            LogEnd(uri);
            return ret;
        }

        public string GetResponseString(Uri uri, string body)
        {
            string ret = string.Empty;
            RefreshTokenCheck();
            LogStart();
            ret = GetResponseString(uri, "POST", body, true, null, XMLorJSON()).Result;
            LogEnd(uri);
            return ret;
        }

        /// <summary>
        /// Lets the caller pick the content type while the method stays POST.
        /// </summary>
        public string GetResponseString(Uri uri, string body, string contentType)
        {
            string ret = string.Empty;
            RefreshTokenCheck();
            LogStart();
            ret = GetResponseString(uri, "POST", body, true, null, contentType).Result;
            LogEnd(uri);
            return ret;
        }

        /// <summary>
        /// The one string-body wrapper that takes the method, so it can send PUT, for which
        /// GetResponse also writes the body.
        /// </summary>
        public string GetResponseString(Uri uri, string body, string contentType, string method)
        {
            string ret = string.Empty;
            RefreshTokenCheck();
            LogStart();
            ret = GetResponseString(uri, method, body, true, null, contentType).Result;
            LogEnd(uri);
            return ret;
        }

        /// <summary>
        /// Byte bodies go to the overload that always POSTs as application/octet-stream; this one
        /// uses DEFAULT_TIMEOUT.
        /// </summary>
        public string GetResponseString(Uri uri, byte[] body, OceanProgressCallback progressCallback)
        {
            string ret = string.Empty;
            RefreshTokenCheck();
            LogStart();
            ret = GetResponseString(uri, body, true, progressCallback, DEFAULT_TIMEOUT).Result;
            LogEnd(uri);
            return ret;
        }

        /// <summary>
        /// Same as the previous overload without progress reporting, and with a timeout the caller
        /// can change.
        /// </summary>
        public string GetResponseString(Uri uri, byte[] body, int timeout = DEFAULT_TIMEOUT)
        {
            string ret = string.Empty;
            RefreshTokenCheck();
            LogStart();
            ret = GetResponseString(uri, body, true, null, timeout).Result;
            LogEnd(uri);
            return ret;
        }

        /// <summary>
        /// GET with no body; progress is reported while the reply body is read.
        /// </summary>
        public string GetResponseString(Uri uri, OceanProgressCallback progressCallback)
        {
            string ret = string.Empty;
            RefreshTokenCheck();
            LogStart();
            ret = GetResponseString(uri, "GET", null, true, progressCallback, XMLorJSON()).Result;
            LogEnd(uri);
            return ret;
        }

        /// <summary>
        /// The only wrapper that lets the caller turn retry off and set the timeout; GetVersion
        /// uses it.
        /// </summary>
        public string GetResponseString(Uri uri, bool retry, int timeout)
        {
            string ret = string.Empty;
            RefreshTokenCheck();
            LogStart();
            ret = GetResponseString(uri, "GET", null, retry, null, XMLorJSON(), timeout).Result;
            LogEnd(uri);
            return ret;
        }

        public string GetResponseString(Uri uri)
        {
            string ret = string.Empty;
            RefreshTokenCheck();
            LogStart();
            ret = GetResponseString(uri, "GET", null, true, null, XMLorJSON()).Result;
            LogEnd(uri);
            return ret;
        }


        /// <summary>
        /// Returns the raw reply bytes of a POST, with the content type picked by XMLorJSON.
        /// </summary>
        public byte[] GetResponseBinary(Uri uri, string body, OceanProgressCallback progressCallback)
        {
            byte[] ret = default(byte[]);
            RefreshTokenCheck();
            LogStart();
            ret = GetResponseBinary(uri, "POST", body, true, progressCallback, XMLorJSON());
            LogEnd(uri);
            return ret;
        }

        public byte[] GetResponseBinary(Uri uri, OceanProgressCallback progressCallback)
        {
            byte[] ret = default(byte[]);
            RefreshTokenCheck();
            LogStart();
            ret = GetResponseBinary(uri, "GET", null, true, progressCallback, XMLorJSON());
            LogEnd(uri);
            return ret;
        }

   
       

        /// <summary>
        /// This fucntion does the follow up read after the response is returned.
        /// Data usages starts to being recorded here.  Sent bytes are created
        /// earlier (with the method defintions and headers the response, but not the body itself).
        /// </summary>
        /// <param name="response"></param>
        /// <param name="progressCallback"></param>
        /// <returns></returns>
        public MemoryStream GetResponseBodyStream(WebResponse response, OceanProgressCallback progressCallback)
        {
            // Created before the try so that a stream, possibly empty, is returned on every path,
            // including a null response or a null response stream.
            MemoryStream bodyStream = new MemoryStream();

            try
            {
                if (response != null)
                {
                    Stream responseStream = response.GetResponseStream();

                    if (responseStream != null) // wp8 RDA2.0 - responseStream is null when connection is lost during read operation .
                    {
                        // A ContentLength of -1 means the length is unknown, and the body is still
                        // read to its end. A length of 0 skips reading and leaves the stream
                        // empty.
                        if (response.ContentLength > 0 || response.ContentLength == -1)
                        {
                            //store file as chunks
                            byte[] buffer = new byte[BufferSize];
                            int bytesRead = 0;
                            long totalBytesRead = 0;
                            // When the length is unknown, progress callbacks get a total of 0.
                            long fileSize = response.ContentLength > 0 ? response.ContentLength : 0;
                            ProgressInterpolator interpolator = new ProgressInterpolator(300) { MinSampleTicks = 10000000 };
                            do
                            {
                                // Read returns 0 at the end of the stream, which ends the loop. A
                                // positive count may be smaller than the buffer.
                                bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                                totalBytesRead += bytesRead;
                                // Every body byte counts toward BytesReceived, including bytes of
                                // a read that is later cancelled.
                                _BytesReceived += bytesRead;  


                                if (bytesRead > 0)
                                {
                                    //write the last read chunk to the file
                                    bodyStream.Write(buffer, 0, bytesRead);

                                    if (progressCallback != null)
                                    {

                                        // Fed the cumulative count so the rate it reports covers
                                        // the whole read so far.
                                        interpolator.Update(totalBytesRead);

                                        OceanProgressEventArgs args =
                                            new OceanProgressEventArgs(totalBytesRead, fileSize, interpolator.ProgressPerSecond);

                                        progressCallback(this, args);

                                        // Setting Cancel in the callback stops reading and
                                        // replaces everything collected with an empty stream. The
                                        // break still reaches the lines below that close the
                                        // response stream.
                                        if (args.Cancel)
                                        {
                                            bodyStream.Close();
                                            bodyStream.Dispose();
                                            bodyStream = null;
                                            bodyStream = new MemoryStream();
                                            break;
                                        }
                                    }
                                }

                            } while (bytesRead > 0);
                            bodyStream.Flush();
                            responseStream.Close();
                            responseStream.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                // A body cut off by the failed read is discarded, as on cancel.
                bodyStream.Dispose();
                bodyStream = new MemoryStream();
            }

            // The stream is rewound so callers read from the start. This happens even after an
            // exception, in which case the stream is empty.
            bodyStream.Seek(0, SeekOrigin.Begin);
            return bodyStream;
        }

        /// <summary>
        /// Copies the whole body into an array, which is empty for a missing, empty or cancelled
        /// body. It is null only if an exception is caught here.
        /// </summary>
        public byte[] GetResponseBodyBinary(WebResponse response, Data.Core.Ocean.OceanProgressCallback progressCallback)
        {
            byte[] binaryData = null;

            try
            {
                MemoryStream bodyStream = GetResponseBodyStream(response, progressCallback);
                if (bodyStream != null)
                {
                    binaryData = bodyStream.ToArray();
                    bodyStream.Close();
                    bodyStream.Dispose();
                    bodyStream = null;
                } 
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return binaryData;
        }

        /// <summary>
        /// Errors from the request or the body read are logged, and the finally block still runs
        /// LoadHeaders and RetryGetResponseBinary, whose return value is the result. GetResponse
        /// catches its own errors and returns null, which is what sets nullResponse.
        /// </summary>
        public byte[] GetResponseBinary(Uri uri, string method, string body, bool retry, OceanProgressCallback progressCallback, string contentType = "text/xml")
        {
            byte[] responseBody = null;
            
            WebResponse response = null;
            try
            {
                // Blocks on .Result for the response before reading its body.
                response = GetResponse(uri, method, body, contentType).Result;
                responseBody = GetResponseBodyBinary(response, progressCallback);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                bool nullResponse = true;
                if (response != null)
                {
                    nullResponse = false;
                    // The headers hook sees this response's headers before the response is closed.
                    LoadHeaders(response.Headers);
                    response.Close();
                    response = null;
                }
                //the below call overrides the response test and will also initiate Aquarium Cards and Email Auth.
                responseBody = RetryGetResponseBinary(nullResponse, retry, responseBody, uri, method, body, progressCallback, contentType);
            }
            return responseBody;
        }

        /// <summary>
        /// Decodes the body with StreamReader's default of UTF-8 unless a byte-order mark says
        /// otherwise. Returns an empty string when there is no body or an exception is caught.
        /// </summary>
        public string GetResponseBodyString(WebResponse response, Data.Core.Ocean.OceanProgressCallback progressCallback)
        {
            string oBodyResponse = string.Empty;

            try
            {
                MemoryStream bodyStream = GetResponseBodyStream(response, progressCallback);
                if (bodyStream != null)
                {
                    
                    StreamReader oStreamReader = new StreamReader(bodyStream);
                    oBodyResponse = oStreamReader.ReadToEnd();
                    bodyStream.Close();
                    bodyStream.Dispose();
                    bodyStream = null;
                    oStreamReader.Dispose();
                    
                    
                } 
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return oBodyResponse;
        }

        /// <summary>
        /// There is no try block here, so an exception from the retry hook reaches the caller's
        /// task. GetResponse and GetResponseBodyString already catch their own errors.
        /// </summary>
        public async Task<string> GetResponseString(Uri uri, string method, string body, 
            bool retry, Data.Core.Ocean.OceanProgressCallback progressCallback, 
            string contentType = "text/xml",
            int timeout = DEFAULT_TIMEOUT)
        {
            string responseBody = string.Empty;
            WebResponse response = null;
            response = await GetResponse(uri, method, body, contentType, timeout);
                
            // The body is read before the response is closed, since closing a WebResponse also
            // closes its stream.
            responseBody = GetResponseBodyString(response, progressCallback);

            // Tells the hook whether GetResponse failed to produce any response at all.
            bool nullResponse = true;

            if (response != null)
            {
                nullResponse = false;
                LoadHeaders(response.Headers);
                response.Close();
                response = null;
            }
            //the below call overrides the response test and will also initiate Aquarium Cards and Email Auth.
            responseBody = await RetryGetResponseString(nullResponse, retry, responseBody, uri, method, body, progressCallback, contentType);

            return responseBody;
        }

        /// <summary>
        /// POST-only byte-array version. The finally block runs the retry hook even when reading
        /// throws, and the hook's result is what is returned.
        /// </summary>
        public async Task<string> GetResponseString(
            Uri uri, 
            byte[] body, 
            bool retry, 
            Data.Core.Ocean.OceanProgressCallback progressCallback,
            int timeout = DEFAULT_TIMEOUT)
        {
            string responseBody = string.Empty;
            string method = "POST";
            WebResponse response = null;

            try
            {
                response = await GetResponse(uri, method, body, timeout);

                responseBody = GetResponseBodyString(response, progressCallback);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                bool nullResponse = true;
                if (response != null)
                {
                    nullResponse = false;
                    LoadHeaders(response.Headers);
                    response.Close();
                }
                //the below call overrides the response test and will also initiate Aquarium Cards and Email Auth.
                responseBody = await RetryGetResponseString(nullResponse, retry, responseBody, uri, body, progressCallback, timeout);
            }

            return responseBody;

        }

        /// <summary>
        /// Sends a byte-array request and returns the raw response, or null after any error, which
        /// ExceptionHandler receives. SaveHeaders runs first so a subclass can add headers before
        /// the method and content type are set.
        /// </summary>
        public async Task<WebResponse> GetResponse(Uri uri, string method, byte[] body, int timeout = DEFAULT_TIMEOUT)
        {

            WebResponse response = null;

            try
            {
                WebRequest req = null;
                req = WebRequest.Create(uri);
                SaveHeaders(req.Headers);
                req.Method = method;
                req.ContentType = "application/octet-stream";
                string h = req.Headers.ToString().Trim();
                if (h != null)
                {
                    Debug.WriteLine("Request Uri: {0}, Method: {3}, Content-Length: {1}, Headers: {2} \r\n", uri.ToString(), body == null ? 0 : body.Length, string.Join(", ", req.Headers.AllKeys), method);
                    // In this overload only the URL length is counted toward BytesSent, not the
                    // body's size.
                    _BytesSent += uri.ToString().Length;
                }


                // A body is written only for a non-empty POST; any other method is sent without
                // one.
                if (method == "POST" && body != null && body.Length > 0)
                {
                    // Content-Length is set from the body only when that header is already
                    // present, for example if SaveHeaders added it.
                    if (req.Headers.AllKeys.Contains("Content-Length"))
                    {
                        req.Headers[HttpRequestHeader.ContentLength] = body.Length.ToString();
                    }

                    // Disposing the request stream finishes the upload before the response is
                    // requested.
                    using (var stream = await req.GetRequestStreamAsync())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }

                // The wait for the response is bounded by the timeout passed to WithTimeout.
                response = await req.GetResponseAsync().WithTimeout(timeout);

                if (response != null)
                {
                    h = response.Headers.ToString().Trim();
                    if (h != null)
                    {
                        Debug.WriteLine("Response Uri: {0}, Content-Length: {1}, Headers: {2} \r\n", uri.ToString(), response.ContentLength, string.Join(", ", response.Headers.AllKeys));
                        // Only the trimmed header text counts here; GetResponseBodyStream adds the
                        // body bytes later.
                        _BytesReceived += h.Length;
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return response;
        }

        /// <summary>
        /// String-body counterpart that sets the content type as given. It returns null after any
        /// error, which ExceptionHandler receives.
        /// </summary>
        public async Task<WebResponse> GetResponse(Uri uri, string method, string body, string contentType, int timeout = DEFAULT_TIMEOUT)
        {
            WebResponse response = null;

            try
            {
                WebRequest req = null;
                req = WebRequest.Create(uri);
                _BytesSent += uri.ToString().Length;
                SaveHeaders(req.Headers);
                req.Method = method;
                req.ContentType = contentType;
                string h = req.Headers.ToString().Trim();
                if (h != null)
                {
                    Debug.WriteLine("Request Uri: {0}, Method: {3}, Content-Length: {1}, Headers: {2} \r\n", uri.ToString(), string.IsNullOrEmpty(body) ? 0 : body.Length, string.Join(", ", req.Headers.AllKeys), method);
                    _BytesSent += uri.ToString().Length;
                }
                // Only POST and PUT send a body; for GET or any other method the body is ignored.
                if (method == "POST" || method == "PUT")
                {
                    if (!string.IsNullOrEmpty(body))
                    {
                        // Blocks on .Result for the request stream. StreamWriter encodes as UTF-8
                        // by default, and closing it finishes the upload.
                        var stream = new StreamWriter(req.GetRequestStreamAsync().Result);
                        stream.Write(body);
                        // BytesSent grows by the string's character count.
                        _BytesSent += body.Length;
                        stream.Flush();
                        stream.Close();
                        stream.Dispose();
                    }
                }
                response = await req.GetResponseAsync().WithTimeout(timeout);

                if (response != null)
                {
                    h = response.Headers.ToString().Trim();
                    if (h != null)
                    {
                        Debug.WriteLine("Response Uri: {0}, Content-Length: {1}, Headers: {2} \r\n", uri.ToString(), response.ContentLength, string.Join(", ", response.Headers.AllKeys));
                        _BytesReceived += h.Length;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return response;
        }



        /// <summary>
        /// Runs GetVersion on a thread-pool thread and calls the callback there. The callback runs
        /// in finally, so it is called even if the work throws, and then it receives null.
        /// </summary>
        public void GetVersionAsync(OceanAsyncCallback<WebServiceVersion> callback, bool retry = true, int timeout = DEFAULT_TIMEOUT)
        {
            ThreadPool.QueueUserWorkItem(delegate{
                OceanAsyncResult<WebServiceVersion> ar = null;
                try
                {
                    // GetVersion catches its own errors and returns null, so a failed lookup
                    // reaches the callback as a result wrapping null.
                    ar = new OceanAsyncResult<WebServiceVersion>(GetVersion(retry, timeout));
                }
                finally
                {
                    callback(ar);
                }
            });
        }

        /// <summary>
        /// Also passes whether the token source was cancelled. The flag is read only after
        /// GetVersion returns and does not stop the request.
        /// </summary>
        public void GetVersionAsync(OceanAsyncCallback<WebServiceVersion> callback, System.Threading.CancellationTokenSource source, bool retry = true, int timeout = DEFAULT_TIMEOUT)
        {
            ThreadPool.QueueUserWorkItem(delegate{
                OceanAsyncResult<WebServiceVersion> ar = null;
                try
                {
                    ar = new OceanAsyncResult<WebServiceVersion>(GetVersion(retry, timeout), source.IsCancellationRequested);
                }
                finally
                {
                    callback(ar);
                }
            });
        }

        /// <summary>
        /// Gets the version of the application.
        /// </summary>
        /// <returns></returns>
        public WebServiceVersion GetVersion(bool retry, int timeout)
        {
            WebServiceVersion version = null;
            try
            {
                // The path starts with "/", matching the BaseURL trimmed for a direct Web API
                // connection.
                string methodName = "/WebServiceInfo/GetVersion";
                Uri uri = new Uri(BaseURL + methodName);
                var session_response_string = GetResponseString(uri, retry, timeout);
                // An empty reply leaves Version unchanged and returns null.
                if (!string.IsNullOrEmpty(session_response_string))
                {
                    // Session servers, and a missing server, are read as XML and others as JSON,
                    // matching the content type XMLorJSON sends.
                    if (IsOceanServerSession())
                    {
                        version = SerializationHelpers.DeserializeObjectFromXmlString<WebServiceVersion>(session_response_string);
                    }
                    else
                    {
                        version = JsonConvert.DeserializeObject<WebServiceVersion>(session_response_string);
                    }
                    // This cached value is what FeatureSupported compares against.
                    _Version = version;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return version;
        }

        /// <summary>
        /// Determines whether [is ocean server session].  returns true if the
        /// _server value is not set which happens at times or if the session server value is true.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is ocean server session]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsOceanServerSession()
        {
            // A missing server counts as a session server, so requests default to XML.
            return _Server == null || _Server.IsSessionServer;
        }

        /// <summary>
        /// Returns the content type for requests: XML for an ocean server session, otherwise JSON.
        /// </summary>
        /// <returns>The content type.</returns>
        public string XMLorJSON()
        { 
            if (IsOceanServerSession())
                return "text/xml";
            else
                return "application/json";
        }

        /// <summary>
        /// Features the supported.  Mirrors method details in mobile utility core and parses Web Service Version in same manner.
        /// </summary>
        /// <param name="feature">The feature.</param>
        /// <returns></returns>
        public bool FeatureSupported(OceanFeature feature)
        {
            // Starts as false, so a feature without a listed minimum, or an error during the
            // comparison, reports unsupported.
            bool supported = false;
            try
            {
                // Null for features that FeatureMinimumVersion does not list.
                Version minVersion = FeatureMinimumVersion(feature);
                if (minVersion != null)
                    supported = WebServiceVersionToUInt64(Version) >= DataHelpers.AppVersionToUInt64(minVersion);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return supported;
        }

        /// <summary>
        /// Returns the lowest server version that supports a feature, or null when none is listed.
        /// It is virtual so subclasses can change the thresholds. Grouped case labels fall through,
        /// so each feature in a group shares one threshold.
        /// </summary>
        public virtual Version FeatureMinimumVersion(OceanFeature feature)
        {
            Version version = default(Version);

            switch (feature)
            {
                case OceanFeature.MineVik_Android:
                case OceanFeature.Authenticate_User_2:
                case OceanFeature.Entity_Images:
                case OceanFeature.Appointment_Counts_For_Location_And_Date_Range:
                case OceanFeature.Image_Info_By_Time_Point:
                case OceanFeature.Employee_List:
                case OceanFeature.Non_Patient_List:
                case OceanFeature.Aquarium:
                case OceanFeature.Super_Questionnaire:
                    // Threshold shared by the first group, including Aquarium and
                    // Super_Questionnaire.
                    version = new Version(5, 0, 4380, 0);
                    break;

                case OceanFeature.Aquarium3:
                    version = new Version(5, 5, 2717, 0);
                    break;

                case OceanFeature.Update_DeviceInfo:
                    version = new Version(5, 5, 4735, 0);
                    break;

                case OceanFeature.Treatment_Card_Field_Lookup_Items:
                case OceanFeature.Treatment_Card_Add_Comment_Entry:
                case OceanFeature.Treatment_Card_Layout_Fields2:
                case OceanFeature.Treatment_Card_Colors:
                    version = new Version(5, 5, 4497, 0);
                    break;

                case OceanFeature.Care_Calls:
                    version = new Version(5, 5, 4985, 0);
                    break;

                case OceanFeature.Treatment_Card_Image_Capture:
                    version = new Version(7, 0, 5567, 0);
                    break;

                case OceanFeature.Treatment_Card_Most_Recent:
                    // The only entry with a non-zero revision, so all four parts of the server
                    // version count for it.
                    version = new Version(8, 0, 5900, 22587);
                    break;

                case OceanFeature.Capture_Signature:
                    version = new Version(8, 0, 0, 0);
                    break;

                case OceanFeature.PhoneNumbers_For_PersonID2:
                    version = new Version(8, 0, 6296, 0);
                    break;

                case OceanFeature.Authenticate_User_3:
                case OceanFeature.Voice_Command:
                case OceanFeature.Aquarium_Share: 
                case OceanFeature.Ceph_Tracing:
                case OceanFeature.Tooth_Chart_View_List:
                case OceanFeature.TwoWay_Questionnaire:
                case OceanFeature.ScanPatientBadge:
                    // Threshold shared by the seven features in this group.
                    version = new Version(9, 0, 0, 0);
                    break;

                case OceanFeature.SigningDocuments:
                case OceanFeature.UploadingDocuments:
                    version = new Version(10, 0, 0, 0);
                    break;
            }

            return version;
        }

        /// <summary>
        /// Web service versions the to unsigned int64.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns></returns>
        private ulong WebServiceVersionToUInt64(WebServiceVersion version)
        {
            // A missing version maps to 0, the lowest ulong, so only a minimum that also converts
            // to 0 could be met before the version is known.
            if (version != null)
                return DataHelpers.AppVersionToUInt64(version.Major, version.Minor, version.Build, version.Revision);

            return (ulong)0;
        }



        /// <summary>
        /// a common write line method definition.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="message">The message.</param>
        public delegate void WriteLine(string tag, string message);



        #region IDisposable Support
        /// <summary>
        /// Set by the first Dispose call so later calls do nothing.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// The class holds no disposable resources of its own and only records that disposal
        /// happened. Subclasses overriding this can release theirs.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The class declares no finalizer; this call lets a subclass that declares one skip it
            // after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
