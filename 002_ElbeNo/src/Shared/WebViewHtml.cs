/*
 * Builds the HTML start page for the web view. It reads ng/index.html from the app assets and
 * fills its configuration placeholder with the environment, the web API password, the URL to load
 * and the app version code. It then replaces each $$VERSION$$ token with that version code.
 */
using System;
using System.IO;
using Android.App;
using Android.Support.V4.Content;
using ElbeNo.Android;

namespace ElbeNo.Shared
{
    public class WebViewHtml
    {
        const string webapipassword = "WEB_API_PASSWORD_PLACEHOLDER";

        public WebViewHtml()
        {
        }

        static string readOriginalContentFromIndex() {
			string returnstring;
            using (var reader = new StreamReader(MainActivitySettings.activityContext.Assets.Open("ng/index.html")))
            {
                returnstring = reader.ReadToEnd();
            }
            return returnstring;
        }

        public static string GetIndexHtmlAsString(string loadUrl) {
            var initialContent = readOriginalContentFromIndex();

            var ENV = REACH_CONFIG.DefaultEnvironment.ToString();
			var VERSIONCODE = Preferences.XamarinAppVersionCode.ToString();

			// Replace needs the exact text "ENV: null, PWD: null, URL: null, GUID: null", so any
			// difference in spacing leaves the page unchanged.
			var newContent = initialContent.Replace("ENV: null, PWD: null, URL: null, GUID: null", "ENV: '" + ENV + "', PWD: '" + webapipassword + "', URL: '" + loadUrl + "', GUID: '" + VERSIONCODE + "'");
            newContent = newContent.Replace("$$VERSION$$", VERSIONCODE);
			return newContent;
        }

    }
}
