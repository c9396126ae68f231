// Stand-in for the app's REST backend: an ASP.NET Core minimal API on 127.0.0.1 with the endpoints that
// AzureHttpClient.PostAsync calls. Its data lives in memory, starting from data.json (the stored settings and
// the notifications sent to each property). It accepts the proxy-form requests that reach it through the
// phone's HTTP proxy and logs one line per request with what it did.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace RestService
{
    public class RestService : IDisposable
    {
        readonly WebApplication app;
        readonly JObject settings;
        readonly JObject notifications;

        public readonly List<string> Log = new List<string>();
        public readonly Dictionary<string, JObject> Registrations = new Dictionary<string, JObject>();
        public readonly Dictionary<string, JObject> Installations = new Dictionary<string, JObject>();

        public string Url { get; }

        /// <summary>Starts the service on a free port of 127.0.0.1 with the data of dataFile.</summary>
        public RestService(string dataFile)
        {
            var data = JObject.Parse(File.ReadAllText(dataFile));
            settings = (JObject)data["settings"];
            notifications = (JObject)data["notifications"];

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            app = builder.Build();
            app.MapPost("/api/settings/GetSqlStoredSetting", (Func<HttpRequest, Task<IResult>>)GetSqlStoredSetting);
            app.MapPost("/api/reach/RegisterDevice", (Func<HttpRequest, Task<IResult>>)RegisterDevice);
            app.MapPost("/api/reach/UnRegisterDevice", (Func<HttpRequest, Task<IResult>>)UnRegisterDevice);
            app.MapPost("/api/reach/CreateInstallation", (Func<HttpRequest, Task<IResult>>)CreateInstallation);
            app.MapPost("/api/cms/notifications/LoadActiveCount", (Func<HttpRequest, Task<IResult>>)LoadActiveCount);
            app.MapPost("/api/cms/notifications/UpdatePushViewed", (Func<HttpRequest, Task<IResult>>)UpdatePushViewed);
            app.StartAsync().Wait();
            Url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        }

        void Write(string line)
        {
            lock (Log)
                Log.Add(line);
            Console.WriteLine("rest: " + line);
        }

        // Lenient: the app also sends JSON with single quotes and unquoted names.
        static async Task<JObject> Body(HttpRequest request)
        {
            return JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
        }

        static IResult Json(JToken value)
        {
            return Results.Content(value.ToString(Newtonsoft.Json.Formatting.None), "application/json");
        }

        async Task<IResult> GetSqlStoredSetting(HttpRequest request)
        {
            var body = await Body(request);
            string key = (string)body["keyString"], type = (string)body["type"];
            var value = settings[key];
            if (value == null)
            {
                Write("GetSqlStoredSetting " + key + " " + type + " -> not found");
                return Results.NotFound();
            }
            JToken answer = type switch
            {
                "INT" => (int)value,
                "BOOL" => (bool)value,
                _ => (string)value,
            };
            Write("GetSqlStoredSetting " + key + " " + type + " -> " + answer.ToString(Newtonsoft.Json.Formatting.None));
            return Json(answer);
        }

        async Task<IResult> RegisterDevice(HttpRequest request)
        {
            var registration = await Body(request);
            string id = (string)registration["RegistrationId"];
            lock (Registrations)
            {
                if (string.IsNullOrEmpty(id) || !Registrations.Values.Any(r => (string)r["RegistrationId"] == id))
                    id = Guid.NewGuid().ToString("N");
                registration["RegistrationId"] = id;
                Registrations[(string)registration["DeviceId"]] = registration;
            }
            Write("RegisterDevice " + registration["DeviceId"] + " handle " + registration["PNSHandle"] + " -> " + id);
            return Json(new JObject { ["RegistrationId"] = id });
        }

        async Task<IResult> UnRegisterDevice(HttpRequest request)
        {
            string handle = (string)(await Body(request))["PNSHandle"];
            List<string> devices;
            lock (Registrations)
            {
                devices = Registrations.Where(r => (string)r.Value["PNSHandle"] == handle).Select(r => r.Key).ToList();
                devices.ForEach(d => Registrations.Remove(d));
            }
            Write("UnRegisterDevice handle " + handle + " -> removed " + devices.Count);
            return Results.Ok();
        }

        async Task<IResult> CreateInstallation(HttpRequest request)
        {
            var installation = await Body(request);
            lock (Installations)
                Installations[(string)installation["DeviceId"]] = installation;
            Write("CreateInstallation " + installation["DeviceId"] + " " + installation["DeviceDescription"] + " " + installation["AppVersion"]);
            return Results.Ok();
        }

        IEnumerable<JObject> Sent(HttpRequest request)
        {
            return notifications[(string)request.Headers["PropertyId"]]?.Children<JObject>() ?? Enumerable.Empty<JObject>();
        }

        async Task<IResult> LoadActiveCount(HttpRequest request)
        {
            string device = (string)(await Body(request))["deviceId"];
            int count;
            lock (notifications)
                count = Sent(request).Count(n => !n["viewedBy"].Values<string>().Contains(device));
            Write("LoadActiveCount property " + request.Headers["PropertyId"] + " device " + device + " -> " + count);
            return Json(count);
        }

        async Task<IResult> UpdatePushViewed(HttpRequest request)
        {
            var body = await Body(request);
            string device = (string)body["deviceId"], push = (string)body["pushId"];
            int marked = 0;
            lock (notifications)
                foreach (var notification in Sent(request).Where(n => (string)n["pushId"] == push && !n["viewedBy"].Values<string>().Contains(device)))
                {
                    ((JArray)notification["viewedBy"]).Add(device);
                    marked++;
                }
            Write("UpdatePushViewed property " + request.Headers["PropertyId"] + " push " + push + " device " + device + " -> " + marked);
            return Json(marked);
        }

        public void Dispose()
        {
            app.StopAsync().Wait();
        }
    }
}
