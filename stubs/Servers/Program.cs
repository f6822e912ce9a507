// Stand-in for the servers and devices the app talks to: the vendor's cloud/push server, the
// start-package server, the home's central unit (scripts and XML-RPC) and an IP camera.
// Everything listens on 127.0.0.1 only. Usage: BraraNo.Servers [dataFolder]
using System;
using System.IO;
using System.Threading;

namespace BraraNo.Servers
{
    public static class Program
    {
        public const int CloudPort = 8090;
        public const int PackagePort = 8091;
        public const int CameraPort = 8092;
        public const int CcuScriptPort = 8181;

        public static void Main(string[] args)
        {
            var data = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "data");
            using var cloud = new CloudServer(CloudPort, data);
            using var ccu = new CcuServer(CcuScriptPort, data);
            using var ccuRpc = new CcuRpcServer(data);
            using var packages = new PackageServer(PackagePort, data);
            using var camera = new CameraServer(CameraPort, data);
            Console.WriteLine($"Cloud/Push  http://127.0.0.1:{CloudPort}/");
            Console.WriteLine($"Startpakete http://127.0.0.1:{PackagePort}/");
            Console.WriteLine($"Zentrale    127.0.0.1:{CcuScriptPort} (Skripte), XML-RPC 2000 2001 2002 2003 2010 8701 9292");
            Console.WriteLine($"Kamera      http://127.0.0.1:{CameraPort}/");
            Console.WriteLine("Stop with Ctrl+C.");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }
    }
}
