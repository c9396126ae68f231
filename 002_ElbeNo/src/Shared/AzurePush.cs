/*
 * Wraps the backend's push endpoints for this device: reading the unread badge count, marking a
 * push as viewed, registering the PNS handle and unregistering it. Each call serializes a small
 * object to JSON and posts it through AzureHttpClient. Registration results are persisted through
 * Preferences.SaveRegistration, which keeps the registration id and handle that later calls read
 * back.
 */
using System;
using System.Threading.Tasks;
using ElbeNo.Android;

namespace ElbeNo.Shared
{
	public class AzurePush
	{
		public AzurePush()
		{
		}

        //BADGES
        public static async Task<int> GetBadgeCountAsync()
        {
			var jsonSend = ServiceStack.StringExtensions.ToJson(new
			{
                deviceId = Preferences.appCommunicationTokens.device.deviceId,
			    userId = Preferences.appCommunicationTokens.authData.PlayerId
			});
            Console.Out.WriteLine(jsonSend);
            var jsonResponse = await AzureHttpClient.PostAsync(new HttpPostData() { endpoint = Endpoint.NotificationsLoadActiveCount, json = jsonSend });
            // A null reply is only logged; Convert.ToInt32 then turns the null string into 0, so
            // callers see a zero badge count rather than an error.
            if (jsonResponse == null)
            {
                Console.Out.WriteLine("Badge Count Error: post not successful.");
            }
            
            return Convert.ToInt32(jsonResponse);
        }


        //Update Push Viewed
        public static async Task<int> UpdatePushViewedAsync(string pushid)
        {
            var jsonSend = ServiceStack.StringExtensions.ToJson(new
            {
                deviceId = Preferences.appCommunicationTokens.device.deviceId,
                pushId = pushid
            });

            // The reply goes through the same integer conversion as the badge count, so a null
            // reply also yields 0.
            return Convert.ToInt32(await AzureHttpClient.PostAsync(new HttpPostData() { endpoint = Endpoint.NotificationsUpdatePushViewed, json = jsonSend }));
        }

        //REGISTER DEVICE FOR PUSH
        public static async Task SendRegistrationAsync(string pnsHandle, string deviceId, int platform)
		{
			// Registration is skipped while a newer privacy policy awaits agreement, as in
			// AzureInstallation.CreateAsync.
			if (Preferences.appCommunicationTokens.newVersionData.newPrivacyPolicyAvailable) return;

			string deviceDescription = Telephony.TelephonyName();

                var obj = new OBDELIAAzurePush.DeviceRegistration()
                {
                    UserId = Preferences.appCommunicationTokens.authData.UserId ?? "",
                    PNSHandle = pnsHandle,
                    DeviceId = deviceId,
                    Platform = platform,
                    RegistrationId = Preferences.appCommunicationTokens.device.registrationId ?? "",
                    DeviceDescription = deviceDescription,
                    AppVersion = Preferences.XamarinAppVersionDescription + " (" + Preferences.XamarinAppVersionCode.ToString() + ")"
                };

                var jsonSend = ServiceStack.StringExtensions.ToJson(obj);
                

				Console.Out.WriteLine(jsonSend);
				var jsonResponse = await AzureHttpClient.PostAsync(new HttpPostData() { endpoint = Endpoint.RegisterDevice, json = jsonSend });
				if (jsonResponse == null)
				{
					Console.Out.WriteLine(deviceDescription + " Register Error: post not successful.");
				}
				else
				{
                    // On success the hub's registration id and the handle just sent are stored,
                    // which also marks push as enabled because the id is non-empty.
                    var serializedReponse = ServiceStack.StringExtensions.FromJson<OBDELIAAzurePush.AzureHubRegistration>(jsonResponse);
					Console.WriteLine("Push Registration Success! " + serializedReponse.RegistrationId);
					Preferences.SaveRegistration(serializedReponse.RegistrationId, pnsHandle);
				}
        }

        //UNREGISTER FOR PUSH

		public static async Task SendUnRegistrationAsync()
        {
            // The handle comes from the stored device data, and the local registration is then
            // cleared with empty strings, which SaveRegistration records as push disabled.
            AzureHttpClient.PostAsync(new HttpPostData() { endpoint = Endpoint.UnRegisterDevice, json = "{PNSHandle:'" + Preferences.appCommunicationTokens.device.pnsHandle + "'}", returnObj = ReturnObject.Nothing });
            Preferences.SaveRegistration(string.Empty, string.Empty);
        }

	}
}
