/*
 * Lets the user name a smart home configuration and continue into cloud setup, or delete it from
 * the menu. OnCreate reads an optional configuration id from the intent. If it parses, the stored
 * configuration is loaded and edit mode is set; otherwise a new in-memory one is created with a
 * fresh id and a default name. Controls are then looked up, styled, wired and filled from that
 * configuration, in that order, because each later step uses fields the earlier ones set. The
 * cloud button saves the name and passes the id on to CloudmaticCloudActivity under the same extra
 * key this screen reads.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content.Res;
using Android.OS;
using AndroidX.AppCompat.App;
using BraraNo.Shared;
using BraraNo.Shared.BL;
using BraraNo.Shared.DAL;
using Google.Android.Material.TextField;

namespace BraraNo.Droid
{
    [Activity (Label = "Verbindungsdaten festlegen", Theme = "@style/BraraNoThemeDesign")]
	public class ChooseCloudMaticType : AppCompatActivity
    {
        #region Empfangsparameter
        /// <summary>
        /// Intent extra key carrying the configuration id as a string. OnCreate reads it, and the
        /// cloud button uses it when handing the id to the next screen.
        /// </summary>
        public const String SMARTHOME_CONFIGURATION_ID = "SMARTHOME_CONFIGURATION_ID";
        #endregion
        #region interne variablen
        Guid _smartHomeConfigurationId;
        SmartHomeConfiguration _smartHomeConfiguration;
        /// <summary>
        /// Set only when an existing configuration was loaded through the intent id.
        /// </summary>
        bool _editMode;
        Android.Widget.Button _btnCloudInstallation;
        Android.Widget.Button _btnLocalInstallation;
        Android.Widget.Button _btnHelp;
        Android.Widget.TextView _lblTitleTop;
        Android.Widget.TextView _lblTitleBelow;
        TextInputLayout _txtName;
        #endregion
        #region Events

        protected override async void OnCreate(Bundle savedInstanceState)
		{
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ChooseCloudMaticType);
            Window.SetSoftInputMode(Android.Views.SoftInput.StateAlwaysHidden);

            // The null-conditional chain means a missing intent or missing extras gives a null
            // string instead of an exception. A non-null result from VerifyGuid selects the
            // load-existing branch.
            Guid? smartHomeConfigurationId = EasyCrossHelper.VerifyGuid(this.Intent?.Extras?.GetString(SMARTHOME_CONFIGURATION_ID)); 
            if (smartHomeConfigurationId != null) {
                _smartHomeConfigurationId = (Guid)smartHomeConfigurationId;
                // This is awaited before the controls are loaded, so the screen stays unfilled
                // until the repository returns.
                _smartHomeConfiguration = await SmartHomeConfigurationRepository.Current.Get(_smartHomeConfigurationId);
                _editMode = true;
            } else {
                // A new configuration exists only in memory until the cloud button saves it. Its
                // default name matches the fallback used there.
                _smartHomeConfiguration = new SmartHomeConfiguration {
                    ID = Guid.NewGuid(),
					Name = "Neue Konfiguration",
                };
            }

            // The order matters: default settings and event wiring dereference the control fields
            // that OnLoadControls sets, and LoadData writes into them.
            OnLoadControls();
            OnSetupDefaultSettings();
            OnWireUpEvents();
            await LoadData();
        }

        void OnSetupDefaultSettings()
        {       
			var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            _btnLocalInstallation.Typeface = CustomClass.GetInstance().EASYFontRegular;
            _btnCloudInstallation.Typeface = CustomClass.GetInstance().EASYFontRegular;
			_btnHelp.Typeface = CustomClass.GetInstance().EASYFontRegular;

			_lblTitleTop.Typeface = CustomClass.GetInstance().EASYFontRegular;
			_lblTitleBelow.Typeface = CustomClass.GetInstance().EASYFontRegular;

			EasyCrossHelper.SetToolbarTitleEasyFont(SupportActionBar, toolbar);
        }       

		void OnWireUpEvents()
        {
            _btnCloudInstallation.Click += async (sender, e) => {
                // An empty name field falls back to the same default name as a new configuration.
                // The configuration is saved before navigating, so the id passed on refers to a
                // stored record.
                _smartHomeConfiguration.Name = String.IsNullOrEmpty(_txtName.EditText.Text) ? "Neue Konfiguration" : _txtName.EditText.Text;
                await SmartHomeConfigurationRepository.Current.Save(_smartHomeConfiguration);

                var newIntent = new Android.Content.Intent(this, typeof(CloudmaticCloudActivity));
                newIntent.PutExtra(SMARTHOME_CONFIGURATION_ID, _smartHomeConfiguration.ID.ToString());
                StartActivity(newIntent);
                OverridePendingTransition(Resource.Animation.fadeinfast, Resource.Animation.fadeoutfast);
            };

            _btnLocalInstallation.Click += async (sender, e) => {
            };

            _btnHelp.Click += (sender, e) =>
            {
                var helpIntent = new Android.Content.Intent(this, typeof(EasyHelpActivity));
                StartActivity(helpIntent);
                OverridePendingTransition(Resource.Animation.fadeinfast, Resource.Animation.fadeoutfast);
            };
        }

        void OnLoadControls()
        {
            // The ?? guards keep a view that was already found, so a repeated call does not repeat
            // the lookup.
            _btnLocalInstallation = _btnLocalInstallation ?? FindViewById<Android.Widget.Button>(Resource.Id.btnLocalInstallation);
            _btnCloudInstallation = _btnCloudInstallation ?? FindViewById<Android.Widget.Button>(Resource.Id.btnCloudInstallation);
			_btnHelp = _btnHelp ?? FindViewById<Android.Widget.Button>(Resource.Id.btnHelp);


			_lblTitleTop = _lblTitleTop ?? FindViewById<Android.Widget.TextView>(Resource.Id.lblTitleTop);
			_lblTitleBelow = _lblTitleBelow ?? FindViewById<Android.Widget.TextView>(Resource.Id.lblTitleBelow);

            // The local-installation button is always hidden here, so only the cloud path is
            // offered.
            _btnLocalInstallation.Visibility = Android.Views.ViewStates.Gone;
            _txtName = _txtName ?? FindViewById<TextInputLayout>(Resource.Id.txtName);
		}

        async Task LoadData()
        {
            try
            {
                // At most one button gets the fixed highlight color. The local one is highlighted
                // when the local connection is active; otherwise the cloud one is highlighted when
                // the CloudMatic id is positive, so an id of 0 leaves both plain. Any exception
                // becomes an alert instead of propagating.
                if (_smartHomeConfiguration.IsLocalConnectionActive)
                {
                    _btnLocalInstallation.SetBackgroundColor(Android.Graphics.Color.Rgb(29, 113, 184));
                }
                else
                {
                    if (_smartHomeConfiguration.CloudMatic.Id > 0)
                    {
						_btnCloudInstallation.SetBackgroundColor(Android.Graphics.Color.Rgb(29, 113, 184));
                    }
                }

                _txtName.EditText.Text = _smartHomeConfiguration?.Name;
            }
            catch(Exception ex)
            {
                UserDialogs.Instance.Alert($"Fehler beim Laden der SmartHome Konfiguration: {ex.Message}"); 
            }
        }
        #endregion

        #region Menu
        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            // The delete menu is inflated only when a configuration exists. Returning true still
            // lets the (possibly empty) menu be shown.
            if (_smartHomeConfiguration != null)
            {
                MenuInflater.Inflate(Resource.Menu.editablelistselectionmenu, menu);
                CustomTypefaceSpan.ApplyFontToMenu(menu);
            }
            return true;
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    OverridePendingTransition(Resource.Animation.fadeinfaster, Resource.Animation.fadeoutfaster);
                    return true;
                case Resource.Id.btnDelete:
                    // Starts the confirm-and-delete flow, and the item counts as handled at once.
                    DeleteCurrentConfiguration();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        async Task DeleteCurrentConfiguration()
        {
            try
            {
                if (_smartHomeConfiguration == null)
                {
                    return;
                }

                // Nothing is deleted unless the user confirms. Declining returns before the
                // loading indicator appears.
                if (!await UserDialogs.Instance.ConfirmAsync($"Möchten Sie die Konfiguration {_smartHomeConfiguration?.Name} wirklich löschen?", "Löschen bestätigen", "Ja, löschen"))
                {
                    return;
                }

                UserDialogs.Instance.ShowLoading("Die Konfiguration wird gelöscht ...");
                await SmartHomeConfigurationRepository.Current.Delete(_smartHomeConfiguration);

                var settings = await SettingsRepository.GetAsync();

                // When the deleted configuration was the active one, the active id is cleared in
                // two places: the stored settings (Guid.Empty) and EssentialSettings (empty
                // string). Afterwards neither still points at the removed record.
                if (settings.ActiveSmartHomeConfigurationId == _smartHomeConfiguration.ID)
                {
                    settings.ActiveSmartHomeConfigurationId = Guid.Empty;

                    EssentialSettings.ActiveSmartHomeConfigurationId = "";

                    await SettingsRepository.SaveAsync(settings);
                }

                // The screen closes only after a successful delete. On failure the exception
                // message is shown and the screen stays open.
                Finish();
                OverridePendingTransition(Resource.Animation.fadeinfaster, Resource.Animation.fadeoutfaster);
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert(ex.Message);
            }
            finally
            {
                // Runs on every path, including the early returns made before ShowLoading.
                UserDialogs.Instance.HideLoading();
            }
        }

        #endregion

    }
}
