/*
 * Start screen where the user picks how the app is used. Each of its two buttons writes a
 * TypeOfUse value into the stored settings before navigating: 1 for smart home, 4 for push.
 * SplashActivity branches on these same values to choose the first screen on later launches. The
 * toolbar is installed as the action bar but then hidden, so no title bar shows.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.OS;
using Android.Content.PM;
using BraraNo.Shared;
using Android.Views;
using AndroidX.AppCompat.App;
using BraraNo.Shared.DAL;
using BraraNo.Shared.BL;

namespace BraraNo.Droid
{
	[Activity(Label = "Willkommen zur EASY App", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, Theme = "@style/BraraNoThemeDesign")]
    public class ChooseUsageActivity : AppCompatActivity
    {
        #region interne variablen
        Button btnUseSmartHome;
        Button btnUsePush;
        TextView txtDesc1;
        Switch _switchAutoLoginActivated;
        #endregion
        #region Events
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
			// Create your application here
			SetContentView(Resource.Layout.ChooseUsageActivity);
			Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            Title = "Willkommen zur EASY App";

            // Controls must be found before setupDefaultSettings and wireUpEvents use them.
            loadControls();
            setupDefaultSettings();
            wireUpEvents();
        }

        void setupDefaultSettings()
        {
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            EasyCrossHelper.SetToolbarTitleEasyFont(SupportActionBar, toolbar);
            // Hidden only after the title font is applied, so the action bar is still fully set
            // up.
            toolbar.Visibility = ViewStates.Gone;

            btnUseSmartHome.Typeface = CustomClass.GetInstance().EASYFontRegular;
            btnUsePush.Typeface = CustomClass.GetInstance().EASYFontRegular;
            txtDesc1.Typeface = CustomClass.GetInstance().EASYFontRegular;
        }

        void wireUpEvents()
        {
            // Smarthome
            btnUseSmartHome.Click += (sender, e) =>
            {
                // The value is saved before the next screen starts, so SplashActivity takes its
                // case 1 branch on the next launch.
                var settings = SettingsRepository.Get();
                settings.TypeOfUse = 1;
                SettingsRepository.Save(settings);

                Intent smartHomeConfigurations = new Intent(this, typeof(SmartHomeConfigurationsActivity));
                StartActivity(smartHomeConfigurations);                
				OverridePendingTransition(Resource.Animation.fadeinfast, Resource.Animation.fadeoutfast);
            };

            btnUsePush.Click += (sender, e) =>
            {
                var settings = SettingsRepository.Get();
                settings.TypeOfUse = 4;
                SettingsRepository.Save(settings);

                Intent pushConfigurations = new Intent(this, typeof(PushLoginActivity));
                // With push data already present, the login screen is skipped for the messages
                // screen. ClearTop and SingleTop reuse an existing instance of the target and drop
                // any activities above it.
                if (EssentialSettings.PushDataAvailable)
                {
                    pushConfigurations = new Intent(this, typeof(PushMessagesActivity));
                }
                pushConfigurations.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

                StartActivity(pushConfigurations);
                OverridePendingTransition(Resource.Animation.fadeinfast, Resource.Animation.fadeoutfast);
            };
        }

        void loadControls()
        {
            btnUseSmartHome = btnUseSmartHome ?? FindViewById<Button>(Resource.Id.btnUseSmartHome);
            btnUsePush = btnUsePush ?? FindViewById<Button>(Resource.Id.btnUsePush);
            // The description text is the view with id lblTitleTop in this layout.
            txtDesc1 = txtDesc1 ?? FindViewById<TextView>(Resource.Id.lblTitleTop);
        }
        
        #endregion
    }
}
