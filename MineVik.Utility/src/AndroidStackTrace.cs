/*
 * Builds a ClientException report from an exception or a message string, stamps it with UTC time,
 * the Android release and a device name, then posts it as JSON to the given URL through
 * NetHelpers. The dict_convert flag picks the body shape: a dictionary with a fixed tag and the
 * report's ToString text, or the serialized report itself. The device name comes from the default
 * Bluetooth adapter when one exists.
 */
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using MineVik.DataModel.Logging;
using MineVik.Utility;
using Newtonsoft.Json;
using System.Diagnostics;
using Android.Content;
using Android.Views;
using Android.Text;
using Android.Widget;
using Android.OS;

namespace MineVik.Utility
{
	public class AndroidStackTrace : StackTraceInfo
	{
        /// <summary>
        /// Gets exception message and stack trace and sends to web server
        /// </summary>
        /// <param name="dict_convert">Adding header</param>
        /// <param name="url">url of web service</param>
        /// <param name="ex">System Exception</param>
        public override void WebLogExceptionInfo(bool dict_convert, string url, System.Exception ex)
        {
            // Passing true asks for file and line info; frame 0 is the top of the exception's
            // trace, nearest the throw point.
            StackTrace st = new StackTrace(ex, true);

            ClientException mex = new ClientException();
            mex.Stack = ex.StackTrace;
            mex.Exception = ex.ToString();
            mex.DateTimeUtc = DateTime.UtcNow;
            mex.DeviceOS = string.Format("Android {0}", Build.VERSION.Release);
            mex.DeviceName = this.GetDeviceName();

            // GetFrame yields null when the trace has no frames, such as for an exception that was
            // never thrown, and then ClassName and MemberName stay unset.
            var method = st.GetFrame(0)?.GetMethod();
            if (method != null)
            {
                mex.ClassName = method.ReflectedType.FullName;
                mex.MemberName = method.Name;
            }

            // extract data into req
            if (dict_convert)
            {
                Dictionary<string, object> req = new Dictionary<string, object>();
                req.Add("Tag", "MyOrthoClientException");
                // The raw exception object is serialized as well, so this body carries both
                // Json.NET's view of the exception and the report text.
                req.Add("Exception", ex);
                req.Add("Message", mex.ToString());

                NetHelpers.GetResponseString(new Uri(url), "POST", JsonConvert.SerializeObject(req));
            }
            else
            {
                NetHelpers.GetResponseString(new Uri(url), "POST", JsonConvert.SerializeObject(mex));
            }
        }

        /// <summary>
        /// Gets exception message and stack trace and sends to web server
        /// </summary>
        /// <param name="dict_convert">Adding header</param>
        /// <param name="url">url of web service</param>
        /// <param name="ex">Exception message</param>
        public override void WebLogExceptionInfo(bool dict_convert, string url, string ex)
        {
            ClientException mex = new ClientException();

            mex.Exception = ex;
            mex.DateTimeUtc = DateTime.UtcNow;
            mex.DeviceOS = string.Format("Android {0}", Build.VERSION.Release);
            mex.DeviceName = this.GetDeviceName();

            // The string overload has no stack, class or member to fill, and its dictionary leaves
            // out the Exception entry.
            if (dict_convert)
            {
                Dictionary<string, string> req = new Dictionary<string, string>();
                req.Add("Tag", "MyOrthoClientException");
                req.Add("Message", mex.ToString());

                NetHelpers.GetResponseString(new Uri(url), "POST", JsonConvert.SerializeObject(req));
            }
            else
            {
                NetHelpers.GetResponseString(new Uri(url), "POST", JsonConvert.SerializeObject(mex));
            }
        }

        /// <summary>
        /// Gets the device name
        /// </summary>
        /// <returns></returns>
        private string GetDeviceName()
        {
            // Returned when the device has no default Bluetooth adapter.
            string device_name = "Droid Server name";

            if (BluetoothAdapter.DefaultAdapter != null)
            {
                device_name = BluetoothAdapter.DefaultAdapter.Name;
                // A null adapter name falls back to the adapter's hardware address.
                if (device_name == null) device_name = BluetoothAdapter.DefaultAdapter.Address;
            }

            return device_name;
        }
    }
}
