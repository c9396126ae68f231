using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Device;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorriNex.Tests
{
    /// <summary>
    /// The app installed and started on a new stand-in phone, whose proxy points at a new REST
    /// stand-in, as the launcher joins them.
    /// </summary>
    public sealed class AppOnPhone : IDisposable
    {
        public readonly RestService.RestService Rest;
        public readonly Phone Phone;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "dorrinex-test-" + Guid.NewGuid().ToString("N"));

        public AppOnPhone(bool online = true, Action<JObject> changeData = null)
        {
            string app = AppContext.BaseDirectory, data = Path.Combine(app, "data.json");
            Directory.CreateDirectory(Folder);
            if (changeData != null)
            {
                var json = JObject.Parse(File.ReadAllText(data));
                changeData(json);
                File.WriteAllText(data = Path.Combine(Folder, "data.json"), json.ToString());
            }
            Rest = new RestService.RestService(data);
            Phone = new Phone(Folder) { Network = online, Proxy = Rest.Url };
            // A new process: the billing connection and the analytics tracker are the statics that a test's app sets and reads.
            ElbeNo.Android.JSBridge.inAppBillingServiceConnection = null;
            typeof(ElbeNo.Android.GAService).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Phone.Install(app, typeof(DorriNex.Android.MainActivity).Assembly, typeof(ElbeNo.Android.JSBridge).Assembly);
            Phone.Start();
        }

        public List<string> Run(string command)
        {
            return Phone.Run(command);
        }

        public void Dispose()
        {
            Rest.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
