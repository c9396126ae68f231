// The start: runs the REST stand-in on 127.0.0.1, points a new stand-in phone's HTTP proxy at it, installs
// the app from this folder and starts it, then feeds the phone the commands typed on standard input (one a
// line, see README.md) until `quit` or the end of input.
using System;
using System.IO;
using Device;

namespace Launcher
{
    class Program
    {
        static void Main()
        {
            string folder = AppContext.BaseDirectory;
            using (var rest = new RestService.RestService(Path.Combine(folder, "data.json")))
            {
                var phone = new Phone(Path.Combine(Path.GetTempPath(), "dorrinex-phone-" + Guid.NewGuid().ToString("N")));
                phone.Proxy = rest.Url;
                phone.Install(folder, typeof(DorriNex.Android.MainActivity).Assembly, typeof(ElbeNo.Android.JSBridge).Assembly);
                phone.Start();
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    if (line.Trim().Length > 0)
                        phone.Run(line);
                }
            }
        }
    }
}
