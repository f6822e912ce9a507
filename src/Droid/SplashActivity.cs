/*
 * Launcher screen that initializes shared plugins, runs start-up work in the background and then
 * routes to the first real screen. The background work runs in three separate try blocks, so a
 * failure in one does not stop the next: fetching key-pinning hashes when online; data migrations
 * with backup and restore; and push registration with one retry. When that work ends, LoadActivity
 * is queued on the thread pool and picks a destination from the stored TypeOfUse value. A shortcut
 * URL read in OnResume is forwarded to the smart home screen.
 */
using Android.App;
using Android.OS;
using System.Threading.Tasks;
using AndroidX.AppCompat.App;
using Android.Content;
using BraraNo.Shared.DAL;
using BraraNo.Shared.BL;
using Plugin.CurrentActivity;
using Acr.UserDialogs;
using Xamarin.Essentials;
using PM = Android.Content.PM;
using BraraNo.Shared.Services;
using Plugin.Connectivity;

namespace BraraNo.Droid
{
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, ConfigurationChanges = PM.ConfigChanges.Orientation | PM.ConfigChanges.ScreenSize, Icon = "@drawable/logo", RoundIcon = "@drawable/logo_round")]
    public class SplashActivity : AppCompatActivity
    {
        /// <summary>
        /// Holds the shortcutUrl extra read in OnResume; LoadActivity forwards it to the smart home
        /// screen.
        /// </summary>
        string urlFromShortcut = "";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Set up first, before any of the background network calls below.
            ServicePointConfiguration.SetUp();

            // The activity tracker, dialogs and Xamarin.Essentials are initialized with this
            // activity before any background work uses them.
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            UserDialogs.Init(this);
            Platform.Init(this, savedInstanceState);
            // StartNew with an async lambda returns a Task<Task>. Unwrap makes the continuation
            // wait for the whole async body rather than only its first await.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        // Hashes are fetched only with a connection. Any error is discarded and
                        // start-up continues.
                        await ServicePointConfiguration.GetValidHashesFromKeyPinningServer();
                    }
                }
                catch { }
                try
                {
                    // These steps run in this order, and an exception skips the rest of this block
                    // but not push registration.
                    await SmartHomeConfigurationRepository.Current.MigrateIfNeeded();
                    await SettingsRepository.MigratePushData();
                    await BraraNo.Shared.DL.MarcelloDatabase.BackupData();
                    await BraraNo.Shared.DL.MarcelloDatabase.RestoreAfterDatabaseUpgradeIfNeeded();
                    // Gibt es eine aktive Konfiguration?
                    await SmartHomeConfigurationRepository.Current.CheckActiveConfiguration();
                }
                catch { }
                try
                {
                    // If the first registration reports false, a second attempt follows after one
                    // second, and its result is not checked.
                    bool registered = await RegistrationHelper.RegisterPush(this);
                    if (!registered)
                    {
                        await Task.Delay(1000);
                        await RegistrationHelper.RegisterPush(this);
                    }
                }
                catch (System.Exception)
                {
                    // nix zu machen
                }
            }).Unwrap().ContinueWith((t) =>
            {
                // The continuation runs whether or not the task faulted. It is scheduled on the UI
                // context but hands LoadActivity to the thread pool, which is why LoadActivity
                // posts its navigation through RunOnUiThread.
                System.Threading.ThreadPool.QueueUserWorkItem((o) => LoadActivity());



            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        void LoadActivity()
        {
            Intent mainIntent;

            // TypeOfUse values 1 and 4 are the ones ChooseUsageActivity writes. Any other value,
            // including an unset one, leads to the usage chooser.
            var settings = SettingsRepository.Get();
            
			switch (settings.TypeOfUse)
			{
				case 1:

					mainIntent = new Intent(this, typeof(CloudMaticSmartHomeActivity));

					// Wenn keine Konfiguration geladen ist, dann auswählen!!
					if (settings.ActiveSmartHomeConfigurationId == System.Guid.Empty)
					{
						var selectTypeOfUseIntent = new Intent(this, typeof(ChooseUsageActivity));
						StartActivity(selectTypeOfUseIntent);
						return;
					}
					else
					{
						// Url from Shortcut
						mainIntent.PutExtra("shortcutUrl", urlFromShortcut);
					}

					// ClearTop and SingleTop reuse an existing smart home activity. FinishAffinity
					// then closes this splash and the activities below it in its task before the
					// new screen starts.
					mainIntent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

					FinishAffinity();

					RunOnUiThread(() =>
					{
						StartActivity(mainIntent);
						OverridePendingTransition(Resource.Animation.fadeinfast, Resource.Animation.fadeoutfast);
					});
					break;
				case 4:
					var pushIntent = new Intent(this, typeof(PushLoginActivity));
					if (EssentialSettings.PushDataAvailable)
					{
						pushIntent = new Intent(this, typeof(PushMessagesActivity));
					}
					pushIntent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

					// The usage chooser is started first and the push screen on top of it, so
					// going back from the push screen lands on the chooser.
					RunOnUiThread(() =>
					{
                        var selectTypeOfUseIntent = new Intent(this, typeof(ChooseUsageActivity));
						StartActivity(selectTypeOfUseIntent);

						StartActivity(pushIntent);
						OverridePendingTransition(Resource.Animation.fadeinfast, Resource.Animation.fadeoutfast);
					});
					break;
				default:
					// type of use ist noch nicht gesetzt
					var selectTypeOfUse = new Intent(this, typeof(ChooseUsageActivity));
					// Unlike the case 1 branch, the splash screen is not finished here.
					RunOnUiThread(() =>
					{
						StartActivity(selectTypeOfUse);
						OverridePendingTransition(Resource.Animation.fadeinfast, Resource.Animation.fadeoutfast);
					});
					break;
			}            
        }

        /// <summary>
        /// OnResume runs after OnCreate, and LoadActivity waits for the background work, so the
        /// shortcut extra is normally read before it is forwarded.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // get the url from shortcut
            urlFromShortcut = this.Intent.GetStringExtra("shortcutUrl");
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] PM.Permission[] grantResults)
        {
            // Results go to both the Permissions plugin and Xamarin.Essentials, so either
            // library's pending requests can complete.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

    }
}
