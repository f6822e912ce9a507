using System;
using System.IO;
using System.Threading;
using AndroidStub;
using BraraNo.Droid;
using BraraNo.Host;
using BraraNo.Shared.DAL;
using Xunit;

namespace BraraNo.Tests
{
    /// <summary>The start through SplashActivity in the host (issue 2).</summary>
    public class StartTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "BraraNo.Start." + Guid.NewGuid().ToString("N"));
        readonly AppHost _host = new AppHost();

        public void Dispose() => Device.Reset();

        void WaitFor<T>()
        {
            for (int i = 0; i < 200 && !(Device.Top is T); i++)
                Thread.Sleep(50);
            AppHost.Idle();
            Assert.IsType<T>(Device.Top);
        }

        [Fact]
        public void SplashRoutesByTypeOfUseAndActiveConfiguration()
        {
            _host.Start(_dir);
            WaitFor<ChooseUsageActivity>();
            var screen = _host.Screen();
            Assert.Contains("btnUseSmartHome", screen);
            Assert.Contains("btnUsePush", screen);

            _host.Tap("btnUseSmartHome");
            WaitFor<SmartHomeConfigurationsActivity>();
            Assert.Equal(1, SettingsRepository.Get(false).TypeOfUse);
            Assert.Contains("Es sind noch keine SmartHome Konfigurationen vorhanden", _host.Screen());

            // A second start: smart home chosen, but no active configuration.
            _host.Start(_dir);
            WaitFor<ChooseUsageActivity>();
        }
    }
}
