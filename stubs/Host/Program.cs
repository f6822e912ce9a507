// The Android host (a stand-in doing Android's part): `BraraNo.Host [dataDir] [wifiName]` starts the
// app on a device connected to that Wi-Fi (none when left out) and reads a user's actions from
// standard input, one a line, printing the screen after each.
using System;
using System.IO;

namespace BraraNo.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var dataDir = args.Length > 0 ? args[0] : Path.Combine(Environment.CurrentDirectory, "host-data");
            AndroidStub.Device.WifiName = args.Length > 1 ? args[1] : null;
            var host = new AppHost();
            host.Start(dataDir);
            Console.Write(host.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var screen = host.Do(line);
                if (screen == null)
                    break;
                Console.WriteLine("> " + line.Trim());
                Console.Write(screen);
            }
            return 0;
        }
    }
}
