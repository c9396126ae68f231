/*
 * Holds two helpers: a toast shown through the stored Android activity context, and a static
 * client that POSTs JSON to the REST service. PostAsync maps each Endpoint value to a relative
 * path, posts the JSON body with a fresh HttpClient, and turns every failure into a null return.
 * Whether a successful reply body is handed back depends on the request's ReturnObject value.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Android.Widget;

using ElbeNo.Android;

namespace ElbeNo.Shared
{
    public class NativeMsgBox
    {
        public NativeMsgBox() { }

        /// <summary>
        /// Shows the message as a long toast, and MainActivitySettings.activityContext must be set
        /// before this is called.
        /// </summary>
        public static void Show(string message)
        {
            global::Android.Widget.Toast toastMsg = global::Android.Widget.Toast.MakeText(ElbeNo.Android.MainActivitySettings.activityContext, message, global::Android.Widget.ToastLength.Long);
            toastMsg.Show();
        }
    }

    public class AzureHttpClient
    {

        public AzureHttpClient() { }


        /// <summary>
        /// Returns the reply text only for a success status with ReturnObject.JObject. A
        /// non-success status, any exception, ReturnObject.Nothing or any other ReturnObject value
        /// all give null, so a caller cannot tell a failed call from one that returns nothing.
        /// </summary>
        public async static Task<string> PostAsync(HttpPostData httpPost)
        {
            string retVal = null;
            
            System.Console.Out.WriteLine("AzureHttp: Creating Client");

            // A new client for each call means the headers added below apply only to this request,
            // and the client is disposed when the call ends.
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(REACH_CONFIG.WebAddress.RestServiceUri);
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                HttpContent httpContent = new StringContent(httpPost.json, Encoding.UTF8, "application/json");

                try
                {

                    System.Console.Out.WriteLine("AzureHttp: posting " + (httpPost.json == null ? 0 : httpPost.json.Length) + " chars");

                    String endpointUri = "";
                    // The two notification endpoints get fixed paths and a PropertyId header. The
                    // rest are built from the enum member's name: GetSqlStoredSetting becomes
                    // "api/settings/GetSqlStoredSetting", and a member named Foo would become
                    // "api/reach/Foo".
                    switch (httpPost.endpoint) {
                        case Endpoint.NotificationsLoadActiveCount:
                            httpClient.DefaultRequestHeaders.Add("PropertyId", Preferences.appCommunicationTokens.propertyId);
                            endpointUri = "api/cms/notifications/LoadActiveCount";
                            break;
                        case Endpoint.NotificationsUpdatePushViewed:
                            httpClient.DefaultRequestHeaders.Add("PropertyId", Preferences.appCommunicationTokens.propertyId);
                            endpointUri = "api/cms/notifications/UpdatePushViewed";
                            break;
                        case Endpoint.GetSqlStoredSetting:
                            endpointUri = "api/settings/" + httpPost.endpoint.ToString();
                            break;
                        default:
                            endpointUri = "api/reach/" + httpPost.endpoint.ToString();
                            break;
                    }

                    // The relative path is resolved against BaseAddress.
                    HttpResponseMessage responseHttp = await httpClient.PostAsync(endpointUri, httpContent);



                    if (responseHttp == null)
                    {
                        System.Console.Out.WriteLine("AzureHttp: (Exit) NULL RESPONSE");
                        return null;
                    }

                    if (!responseHttp.IsSuccessStatusCode)
                    {
                        System.Console.Out.WriteLine("AzureHttp: Problem.  " + responseHttp.ReasonPhrase + ". " + responseHttp.RequestMessage + ". ");
                        return null;
                    }

                    System.Console.Out.WriteLine("AzureHttp: Reading Content");

                    retVal = await responseHttp.Content.ReadAsStringAsync();

                    System.Console.Out.WriteLine("AzureHttp: Returning");

                    switch(httpPost.returnObj) {
                        case ReturnObject.JObject:
                            System.Console.Out.WriteLine("AzureHttp: success. content length: " + (retVal == null ? 0 : retVal.Length));
                            return retVal;
                        case ReturnObject.Nothing:
                            System.Console.Out.WriteLine("AzureHttp: success. no content.");
                            return null;
                        default:
                            return null;
                    }

                }
                catch
                {
                    return null;
                }

            }
        }
    }
}
