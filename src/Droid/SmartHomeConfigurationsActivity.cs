/*
 * Lists the stored smart home configurations and opens ChooseCloudMaticType to add or edit one.
 * OnCreate sets up the layout, the toolbar and the row-click handler. OnResume reloads every
 * configuration each time the activity comes into view, and when there are none it offers to
 * create one. A tapped row passes its configuration ID as an extra; the add action and the offer
 * start the same activity without an ID.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using BraraNo.Shared;
using BraraNo.Shared.BL;
using BraraNo.Shared.DAL;
using SearchView = AndroidX.AppCompat.Widget.SearchView;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace BraraNo.Droid
{
	/// <summary>
	/// With SingleTop, an intent for this activity while it is already on top reuses it instead of
	/// stacking a copy.
	/// </summary>
	[Activity(Label = "SmartHome Konfigurationen", Theme = "@style/BraraNoThemeDesign", LaunchMode = LaunchMode.SingleTop)]
	public class SmartHomeConfigurationsActivity : AppCompatActivity
    {
        private ListView _listView;
        private SmartHomeConfigurationAdapter _dataAdapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView (Resource.Layout.SettingsSmartHomeConfigurations);

            Window.SetSoftInputMode(Android.Views.SoftInput.StateAlwaysHidden);
            Title = "SmartHome Konfigurationen";

	        // The list view must be found before WireUpEvents attaches the click handler; the
	        // adapter is set later, in OnResume.
	        LoadControls();

            SetupDefaultSettings();

            WireUpEvents();
        }

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
            switch (item.ItemId)
            {
                // The toolbar's up arrow closes this screen with a fade.
                case Android.Resource.Id.Home:
                    Finish();
                    OverridePendingTransition(Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out);
                    return true;

                case Resource.Id.action_setting_smarthomeconfigurations_add:
                    AddConfiguration();
                    return true;
    
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.setting_smarthomeconfiguration, menu);

			// Menu titles, including one level of submenu items, get the app font.
			CustomTypefaceSpan.ApplyFontToMenu(menu);
            return true;
		}

		private void LoadControls()
		{
			_listView = FindViewById<ListView>(Resource.Id.settings_smarthomeconfigurations_lstSmartHomeConfigurations);
		}

        private void SetupDefaultSettings()
        {
	        var toolbar = FindViewById<Toolbar>(Resource.Id.my_custom_toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            FindViewById<TextView>(Resource.Id.toolbar_title).Typeface = BraraNo.Shared.CustomClass.GetInstance().EASYFontRegular; 
	        EasyCrossHelper.SetToolbarTitleEasyFont(SupportActionBar, toolbar, false);
		}

        private void WireUpEvents()
        {
            _listView.ItemClick += _listView_ItemClick;
        }

        private void _listView_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
        {
            // The row position is mapped through the current adapter. Null means no configuration
            // matches that row, and the user gets an alert instead of an edit screen.
            var configuration = _dataAdapter.GetItemByIndex(e.Position);

            if (configuration == null)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert("Die ausgewählte SmartHome Konfiguration konnte in den Daten nicht gefunden werden");
                return;
            }

            EditConfiguration(configuration.ID);
        }

        /// <summary>
        /// Exceptions from the awaited load are caught here, so the loading indicator is always
        /// hidden before an error alert shows.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();

            try
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Daten werden geladen ...");
                var configurations = await BraraNo.Shared.DAL.SmartHomeConfigurationRepository.Current.GetAll();

                // A fresh adapter on every resume makes additions or edits made in
                // ChooseCloudMaticType show up on return.
                _dataAdapter = new SmartHomeConfigurationAdapter(this, configurations.ToList());
                _listView.Adapter = _dataAdapter;

                Acr.UserDialogs.UserDialogs.Instance.HideLoading();

				// The offer returns on every resume while the list is empty, including after a
				// refusal or an add that was not saved.
				if (!_dataAdapter.GetData().Any())
				{
					var choice = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("Es sind noch keine SmartHome Konfigurationen vorhanden, möchten Sie eine anlegen?",
						"SmartHome Konfiguration", "Ja, hinzufügen", "Abbrechen");

					if (choice)
					{
						AddConfiguration();
					}

                }
            }
            catch (Exception e)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                Acr.UserDialogs.UserDialogs.Instance.Alert("Fehler beim Abrufen: " + e.Message);
            }
        }

        private void AddConfiguration()
        {
            // Without an ID extra, the next activity starts a new configuration.
            var intent = new Intent (this, typeof(ChooseCloudMaticType));
            StartActivity(intent);

            OverridePendingTransition(Resource.Animation.enter_from_right, Resource.Animation.leave_to_left);
        }

        private void EditConfiguration(Guid smartHomeConfigurationId)
        {
			var intent = new Intent(this, typeof(ChooseCloudMaticType));
            // The GUID travels as a string under the key
            // ChooseCloudMaticType.SMARTHOME_CONFIGURATION_ID.
            intent.PutExtra(ChooseCloudMaticType.SMARTHOME_CONFIGURATION_ID, smartHomeConfigurationId.ToString());
            
			StartActivity(intent);

			OverridePendingTransition(Resource.Animation.enter_from_right, Resource.Animation.leave_to_left);
        }
    }
}
