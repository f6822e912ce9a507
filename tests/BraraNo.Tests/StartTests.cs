/*
 * Runs the app's start in AppHost against a fresh folder and checks where SplashActivity leads:
 * with nothing saved it shows ChooseUsageActivity, and a tap on the smart home button opens the
 * empty configurations list. Dispose resets Device so the next test starts without this one's
 * activities.
 */
using System;
using AndroidStub;
using BraraNo.Droid;
using BraraNo.Host;
using BraraNo.Shared.DAL;
using Xunit;
using static BraraNo.Tests.TestSupport;

namespace BraraNo.Tests
{
    /// <summary>The start through SplashActivity in the host.</summary>
    public class StartTests : IDisposable
    {
        readonly string _dir = TempDir("Start");
        readonly AppHost _host = new AppHost();

        public void Dispose() => Device.Reset();

        /// <summary>
        /// Polls Device.Top through Until, at most 200 times 50 ms, then asserts the type, so a
        /// failure names the activity actually on top.
        /// </summary>
        void WaitFor<T>()
        {
            Until(() => Device.Top is T);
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
            // Reads the settings the tap just saved; the smart home choice must leave TypeOfUse at
            // 1.
            Assert.Equal(1, SettingsRepository.Get(false).TypeOfUse);
            Assert.Contains("Es sind noch keine SmartHome Konfigurationen vorhanden", _host.Screen());

            // A second start: smart home chosen, but no active configuration.
            _host.Start(_dir);
            WaitFor<ChooseUsageActivity>();
        }
    }
}
