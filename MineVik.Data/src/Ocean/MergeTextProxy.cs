using System;
using System.Linq;
using Newtonsoft.Json;

namespace MineVik.Data.Ocean
{
    public class MergeTextProxy : ProxyBase
    {
        public MergeTextProxy(OceanBase ocean)
            : base(ocean)
        {
        }

        /// <summary>
        /// Returns the server's response string for the merged template, or null when the request
        /// fails; exceptions are handed to the app's exception handler, not rethrown.
        /// </summary>
        public string GetMergeTxt(Guid patID, Guid? billID, Guid? docID, string text, bool? diTokens)
        {
            string result = null;

                try
                {
                    //Take the methodPath and replace the {}
                 string methodPath = "/dapi/MergeText?patientId={patientId}";


                  // Guids go into the query in "B" format, with braces and hyphens, e.g.
                  // {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}.
                  methodPath = ReplaceValue(methodPath, "patientId", patID.ToString("B"));
                  if (billID != null)
                  {
                      // Optional parameters are appended before substitution, so each placeholder
                      // exists only when its value was supplied.
                      methodPath += "&billingPartyId={billingPartyId}";
                      methodPath = ReplaceValue(methodPath, "billingPartyId", ((Guid)billID).ToString("B"));
                  }
                  // 'if a doctor GUID is passed, include it in the request
                  if (docID != null)
                  {
                      methodPath += "&doctorId={doctorId}";
                      methodPath = ReplaceValue(methodPath, "doctorId", ((Guid)docID).ToString("B"));
                  }

                  // 'if a diTokens is passed, include it in the request
                  if (diTokens != null)
                  {
                      methodPath += "&diTokens={diTokens}";
                      // bool.ToString() gives "True" or "False", capitalised.
                      methodPath = ReplaceValue(methodPath, "diTokens", ((bool)diTokens).ToString());
                  }
                  

                  //Create the JSON string to send.
                  string jsonSend = JsonConvert.SerializeObject(text);

                  //Create the uri in the form that is needed for the call.
                 Uri uri = new Uri(this.Ocean.BaseURL.ToString() + methodPath);

                  //Get the resultant string from the webservice.  In this case, JSON ofc.
                 result = this.Ocean.GetResponseString(uri, jsonSend);
               }
               catch (Exception exc)
               {
                   MineVik.Utility.ExceptionHandler.HandleException(exc, true);
               }

               return result;
           }

        
    }
}
