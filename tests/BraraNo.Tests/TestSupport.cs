using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BraraNo.Host;
using BraraNo.Shared.DL;
using Xunit;

namespace BraraNo.Tests
{
    /// <summary>What several test classes share: ports, folders, waiting, the push send call.</summary>
    internal static class TestSupport
    {
        /// <summary>The test data the stand-in servers read (copied next to the tests).</summary>
        public static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data");

        /// <summary>A fresh folder path under the temp folder ("BraraNo.name.guid"); not created.</summary>
        public static string TempDir(string name) => Path.Combine(Path.GetTempPath(), "BraraNo." + name + "." + Guid.NewGuid().ToString("N"));

        /// <summary>Points the device and the store at the folder and opens the store afresh.</summary>
        public static void UseDataFolder(string dir)
        {
            AndroidStub.Device.DataDir = dir;
            MarcelloDatabase.DataFolder = dir;
            MarcelloDatabase.Reset();
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Polls every 50 ms, at most the given times, waits idle, then asserts the condition.</summary>
        public static void Until(Func<bool> condition, int tries = 200)
        {
            for (int i = 0; i < tries && !condition(); i++)
                Thread.Sleep(50);
            AppHost.Idle();
            Assert.True(condition());
        }

        /// <summary>Posts a message to the cloud stand-in's push/send and gives the status it answers.</summary>
        public static async Task<int> PushSendAsync(string url, string json)
        {
            using var client = new HttpClient();
            var response = await client.PostAsync(url + "push/send", new StringContent(json, Encoding.UTF8, "application/json"));
            return System.Text.Json.JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("status").GetInt32();
        }
    }
}
