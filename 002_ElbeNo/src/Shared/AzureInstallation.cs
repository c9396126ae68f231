/*
 * Registers this device as an installation with the backend by posting a DeviceRegistration as
 * JSON to the CreateInstallation endpoint and ignoring the reply, unless a newer privacy policy
 * still awaits agreement.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using ElbeNo.Android;


namespace ElbeNo.Shared
{
    public class AzureInstallation
    {
        public AzureInstallation()
        {
            
        }

        public static async Task CreateAsync(string deviceId, int platform) {

			if (Preferences.appCommunicationTokens.newVersionData.newPrivacyPolicyAvailable) return;

			string deviceDescription = Telephony.TelephonyName();

			// AppVersion reads like "1.4 (42)": the version name, then the version code in
			// brackets.
			var obj = new OBDELIAAzurePush.DeviceRegistration()
			{
                UserId = Preferences.appCommunicationTokens.authData.UserId ?? "",
				DeviceId = deviceId,
				Platform = platform,
				DeviceDescription = deviceDescription,
				AppVersion = Preferences.XamarinAppVersionDescription + " (" + Preferences.XamarinAppVersionCode.ToString() + ")"
			};

			var jsonSend = ServiceStack.StringExtensions.ToJson(obj);
			Console.Out.WriteLine(jsonSend);
			await AzureHttpClient.PostAsync(new HttpPostData() { endpoint = Endpoint.CreateInstallation, json = jsonSend });

        }
    }
}
