using System;
using System.IO;
using System.Threading.Tasks;
using System.Net;
using System.Net.NetworkInformation;
using System.Diagnostics;

namespace MineVik.Utility
{
  public static class NetHelpers
  {
    const int BUFFER_SIZE = 8192;

    /// <summary>
    /// Total byte sent
    /// </summary>
    static long _BytesSent;
    public static long BytesSent { get { return _BytesSent; } }

    /// <summary>
    /// Total bytes received
    /// </summary>
    static long _BytesReceived;
    public static long BytesReceived { get { return _BytesReceived; } }

    public async static Task<byte[]> GetResponseBinary(Uri uri, string method, string body,
      System.Net.WebHeaderCollection headerCollection, ProgressCallback progressCallback)
    {
      byte[] responseBody = null;
      WebResponse response = null;

      try
      {
        response = await GetResponse(uri, method, body, headerCollection);
        responseBody = GetResponseBodyBinary(response, progressCallback);
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, false);
      }
      finally
      {
				// Cleanup the response
        if (response != null)
				{
          response.Close();
					response = null;
				}
      }

      return responseBody;
    }

    /// <summary>
    /// Performs an asynchronous network request and returns the data based on the passed
    /// method, url, and body.
    /// </summary>
    /// <returns>Byte[] of received data from the specified network request</returns>
    public async static Task<byte[]> GetResponseBinary(Uri uri, string method, string body,
      ProgressCallback progressCallback)
    {
      byte[] responseBody = null;
      WebResponse response = null;

      try
      {
        response = await GetResponse(uri, method, body);
        responseBody = GetResponseBodyBinary(response, progressCallback);
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, false);
      }
      finally
      {
				// Cleanup the response
        if (response != null)
				{
          response.Close();
					response = null;
				}
      }

      return responseBody;
    }

    /// <summary>
    /// To get redirect url for given url.
    /// </summary>
    public static string GetRedirectURL(string url)
    {
      string ret = string.Empty;

      try
      {
        WebRequest request = HttpWebRequest.Create(new Uri(url));

        request.Method = "GET";
        request.ContentType = "text/xml";
        WebResponse response = request.GetResponseAsync().GetAwaiter().GetResult();

        if (response != null)
        {
          ret = response.ResponseUri.AbsoluteUri;
          response.Close();
        }
      }
      catch (WebException ex)
      {
        if (ex.Response != null)
        {
          ret = ex.Response.ResponseUri.AbsoluteUri;
          ex.Response.Close();
        }
      }

      int lastSlash = ret.LastIndexOf("/");
      return lastSlash < 0 ? ret : ret.Substring(0, lastSlash);
    }

    /// <summary>
    /// Performs an asynchronous web request and returns its response
    /// </summary>
    public async static Task<WebResponse> GetResponse(Uri uri, string method, string body, WebHeaderCollection headerCollection)
    {
      WebResponse respWeb = null;

      try
      {
        WebRequest request = WebRequest.Create(uri);

        request.Method = method;
        request.ContentType = "text/json";

        if (headerCollection != null)
				{
          request.Headers = headerCollection;
				}

        var s = request.Headers.ToString().Trim();
        if (s != null)
				{
					Debug.WriteLine("Request Uri: {0}, Content-Length: {1}, Headers: {2} \r\n", uri.ToString(), string.IsNullOrEmpty(body) ? 0 : body.Length, s);
          _BytesSent += uri.ToString().Length;
				}

        // Special handling to send the data to the request stream
        if ((method == "POST") && !string.IsNullOrEmpty(body))
        {
          using (StreamWriter sw = new StreamWriter(request.GetRequestStreamAsync().Result))
          {
            sw.Write(body);
            _BytesSent += body.Length;
            sw.Flush();
            sw.Close();
            sw.Dispose();
          }
        }

        respWeb = await request.GetResponseAsync().WithTimeout(15 * 1000);

        if (respWeb != null)
        {
          s = respWeb.Headers.ToString().Trim();
          if (s != null)
          {
            Debug.WriteLine("Response Uri: {0}, Content-Length: {1}, Headers: {2} \r\n", uri.ToString(), respWeb.ContentLength, s);
            _BytesReceived += s.Length;
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, false);
      }

      return respWeb;
    }

    public async static Task<WebResponse> GetResponse(Uri uri, string method, string body)
    {
      return await GetResponse(uri, method, body, null);
    }

    public async static Task<string> GetResponseString(Uri uri, string method, string body)
    {
      return await GetResponseString(uri, method, body, null);
    }

    public async static Task<string> GetResponseString(Uri uri, string method, string body, WebHeaderCollection headerCollection)
    {
      string retString = string.Empty;

      try
      {
        WebResponse response = await GetResponse(uri, method, body, headerCollection);

        using (StreamReader responseReader = new StreamReader(response.GetResponseStream()))
        {
          // Read the contents of the web response into our string
          retString = responseReader.ReadToEnd();
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, false);
      }

      return retString;
    }

    public static byte[] GetResponseBodyBinary(WebResponse response, ProgressCallback progressCallback)
    {
      byte[] ret = null;

      try
      {
        MemoryStream ms = GetResponseBodyStream(response, progressCallback);

        if (ms != null)
        {
          ret = ms.ToArray();

          ms.Close();
          ms.Dispose();
          ms = null;
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, false);
      }

      return ret;
    }


    /// <summary>
    /// Returns the body contento of the response as binary data in a MemoryStream
    /// </summary>
    /// <param name="response">WebResponse to process</param>
    /// <param name="progressCallback">Progress callback for operation</param>
    /// <returns>Stream positioned at the start of the received data</returns>
    public static MemoryStream GetResponseBodyStream(WebResponse response, ProgressCallback progressCallback)
    {
      MemoryStream ret = new MemoryStream();

      try
      {
        // Download the data in chunks into a large byte array
        if (response != null)
        {
          Stream rstream = response.GetResponseStream();

          // If we have data
          if ((rstream != null) && (response.ContentLength != 0))
          {
            byte[] buffer = new byte[BUFFER_SIZE];
            int bytes = 0;

            long dataRead = 0;
            long dataTotal = response.ContentLength;

            ProgressInterpolator interpolator = new ProgressInterpolator(300);
            interpolator.MinSampleTicks = 10000000;
            
            DateTime lastCallback = DateTime.Now;

            do
            {
              bytes = rstream.Read(buffer, 0, buffer.Length);
              dataRead += bytes;
              _BytesReceived += bytes;

              if (bytes > 0)
              {
                // Write the data down to the memory stream
                ret.Write(buffer, 0, bytes);

                // Process callbacks as necessary
                if ((progressCallback != null) && (DateTime.Now > lastCallback.AddSeconds(1)))
                {
                  interpolator.Update(dataRead);
                  ProgressEventArgs args = new ProgressEventArgs(dataRead, dataTotal,
                    interpolator.ProgressPerSecond);

                  // Process the progress callback. If cancel is requested, stop
                  progressCallback(args);

                  // Return an empty but non-null stream so the caller doesn't throw
                  if (args.Cancel)
                  {
                    // Cleanup the return stream
                    ret.Close();
                    ret.Dispose();
                    ret = null;

                    ret = new MemoryStream();

                    // Stop processing the stream
                    break;
                  }

                  lastCallback = DateTime.Now;
                }
              }
            }
            while (bytes > 0);

            // Flush the data out to the baking store
            ret.Flush();
            rstream.Close();
            rstream.Dispose();
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, false);
        ret.Dispose();
        ret = new MemoryStream();
      }

      ret.Seek(0, SeekOrigin.Begin);
      return ret;
    }

    /// <summary>
    /// Replaces a string token with the passed string value, url encodes the value
    /// </summary>
    /// <param name="query">Query to pass to the replace function.</param>
    /// <param name="name">Name of query parameter</param>
    /// <param name="value">String value to replace with</param>
    /// <returns>Query with the token replaced</returns>
    public static string ReplaceValue(string query, string name, string value)
    {
      return query.Replace("{" + name + "}", System.Net.WebUtility.UrlEncode(value));
		}

    /// <summary>
    /// Replaces a string token with the passed string value, url encodes the value
    /// </summary>
    /// <param name="query">Query to pass to the replace function.</param>
    /// <param name="name">Name of query parameter</param>
    /// <param name="value">String value to replace with</param>
    /// <returns>Query with the token replaced</returns>
    public static string ReplaceValue(string query, string name, int value)
    {
      return ReplaceValue(query, name, value.ToString());
    }

    /// <summary>
    /// Replaces a string token with the passed string value, url encodes the value
    /// </summary>
    /// <param name="query">Query to pass to the replace function.</param>
    /// <param name="name">Name of query parameter</param>
    /// <param name="value">String value to replace with</param>
    /// <returns>Query with the token replaced</returns>
    public static string ReplaceValue(string query, string name, float value)
    {
      return ReplaceValue(query, name, value.ToString());
    }

    /// <summary>
    /// Replaces a string token with the passed string value, url encodes the value
    /// </summary>
    /// <param name="query">Query to pass to the replace function.</param>
    /// <param name="name">Name of query parameter</param>
    /// <param name="value">String value to replace with</param>
    /// <returns>Query with the token replaced</returns>
    public static string ReplaceValue(string query, string name, DateTime value)
    {
      return ReplaceValue(query, name, DataHelpers.ToUTCTimeString(value));
    }

		public static string UrlEncode(string str)
		{
      return System.Net.WebUtility.UrlEncode(str);
		}

		public static string UrlDecode(string str)
		{
      return System.Net.WebUtility.UrlDecode(str);
		}
  }
}
