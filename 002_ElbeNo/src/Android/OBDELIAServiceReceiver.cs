/*
 * Acts on in-app broadcasts for the action that JSBridge sends; each boolean extra selects one job
 * (badge update, starting or stopping location listening, or showing the main WebView).
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using ElbeNo.Shared;

namespace ElbeNo.Android
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[] { "com.service.obdelia.GarraBex" })]
    public class OBDELIAServiceReceiver : BroadcastReceiver
    {
        // The flags are independent, so one intent can trigger several jobs in this order. When
        // the badge count is requested, the later checks run only after that await completes.
        public override async void OnReceive(Context context, Intent intent)
        {
            bool updateBadgeCount = intent.GetBooleanExtra("UpdateBadgeCount", false);
            bool GeoStartListening = intent.GetBooleanExtra("GeoStartListening", false);
            bool GeoStopListening = intent.GetBooleanExtra("GeoStopListening", false);
            bool ApplicationIsReady = intent.GetBooleanExtra("ApplicationIsReady", false);

            if (updateBadgeCount)
            {
                int count = await AzurePush.GetBadgeCountAsync();

                // The count is an int, so its ToString is a valid JavaScript number inside the
                // script that FireEvent builds.
                OBDELIAWebView.FireEvent("UpdateBadgeCount", count);
            }

            if(GeoStartListening)
            {
                OBDELIALocationServices.GeoStartListening();
            }

            if(GeoStopListening)
            {
                OBDELIALocationServices.GeoStopListening();
            }

            if(ApplicationIsReady)
            {
                MainActivitySettings.web_view.Visibility = ViewStates.Visible;
            }
        }
    }
}
