namespace ElbeNo.Shared
{
    /// <summary>
    /// Connection settings per customer and running environment. SetConnectionConfiguration must run
    /// before Preferences.LoadPreferences, because every server call reads WebAddress.RestServiceUri.
    /// </summary>
    public static class REACH_CONFIG
    {
        public enum Customer
        {
            DorriNex
        }

        public enum RunningEnvironment
        {
            obdelia_production_dos_loki
        }

        public static class WebAddress
        {
            /// <summary>
            /// Base address of the REST service. It must end in '/', because the endpoints are
            /// resolved relative to it.
            /// </summary>
            public static string RestServiceUri { get; set; }
        }

        public static class GoogleAnalytics
        {
            public static string Code { get; set; }
        }

        /// <summary>
        /// Injected into the web app as ENV.
        /// </summary>
        public static RunningEnvironment DefaultEnvironment { get; set; }
        public static string GooglePlayPublicKey { get; set; }
        public static bool isSocialGames { get; set; }

        public static void SetConnectionConfiguration(Customer customer, RunningEnvironment environment)
        {
            DefaultEnvironment = environment;
            WebAddress.RestServiceUri = "http://your-rest-service.invalid/";
            GooglePlayPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
            GoogleAnalytics.Code = "YOUR_GOOGLE_ANALYTICS_CODE";
            isSocialGames = true;
        }
    }
}
