using System;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using ElbeNo.Android;
using ServiceStack.Text;
using ServiceStack;

namespace ElbeNo.Shared
{

	public class OBDELIALocationResults {
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public bool IsGeolocationEnabled { get; set; }
	}

	public class OBDELIALocationServices
	{
		public OBDELIALocationServices()
		{
		}

		public static IGeolocator locator {
            get;
            set;
        }

        static EventHandler<PositionEventArgs> positionChanged;
        

        /// <summary>
        /// DesiredAccuracy is in metres. Listening starts only if geolocation is available, enabled
        /// and not already running. new TimeSpan(1000) is 1000 ticks, which is 0.1 ms, and a
        /// minimum distance of 0 passes every update through. The handler of an earlier call is
        /// replaced, so each position fires one event.
        /// </summary>
        public static void GeoStartListening()
		{
			locator = CrossGeolocator.Current;
			locator.DesiredAccuracy = 5;
			if (locator.IsGeolocationAvailable && locator.IsGeolocationEnabled && !locator.IsListening)
			{
				locator.StartListeningAsync(new TimeSpan(1000), 0, false);
			}

			 locator.PositionChanged -= positionChanged;
			 locator.PositionChanged += positionChanged = (sender, e) =>
            {
                // Positions are forwarded only while listening. Each one reaches the web view as
                // an "UpdateGeolocation" event carrying the JSON of OBDELIALocationResults.
                if (locator.IsListening)
                {
                    Console.WriteLine("Position changed. " + e.Position.Latitude + " | " + e.Position.Longitude);
                    var autoevent = new OBDELIALocationResults {
                        IsGeolocationEnabled = true,
                        Latitude = e.Position.Latitude,
                        Longitude = e.Position.Longitude
                    };
                    OBDELIAWebView.FireEvent("UpdateGeolocation", autoevent.ToJson());
                }
			};
		}

		/// <summary>
		/// locator is only set by GeoStartListening, which must have run before this and the two
		/// methods below.
		/// </summary>
		public static void GeoStopListening()
		{
			locator.StopListeningAsync();
		}

		public static void CheckToStartListeningOnMainViewEntering()
		{
            if (!locator.IsListening)
            {
                locator.StartListeningAsync(new TimeSpan(1000), 0, false);
            }
		}

		public static void CheckToStopListeningOnMainViewLeaving()
		{
            if (locator.IsListening)
            {
                locator.StopListeningAsync();
            }
		}
    }
}
