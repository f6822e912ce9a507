/*
 * Android screen where the user enters a CloudMatic ID, username and password, checks the login
 * against the push server, and stores the result as the active smart home configuration. OnCreate
 * reads an optional configuration Guid from the intent, finds and styles the views, attaches
 * handlers, then loads or creates the configuration on a background task and fills the fields on
 * the main thread. Once that configuration is loaded, the text and switch handlers copy each edit
 * into it. Saving validates the input, copies the fields again, checks the login, persists
 * settings and configuration, and returns to CloudMaticSmartHomeActivity.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.OS;
using Android.Widget;
using Android.Text;
using Android.Webkit;
using Android.Text.Method;
using Android.Views.InputMethods;
using AndroidX.AppCompat.Widget;
using BraraNo.Shared;
using BraraNo.Shared.BL;
using BraraNo.Shared.DAL;
using BraraNo.Shared.Services;
using Acr.UserDialogs;
using Google.Android.Material.TextField;

namespace BraraNo.Droid
{
    /// <summary>
    /// Because orientation and screen size changes are declared as handled here, rotating the
    /// device does not recreate the activity, so the loaded configuration and typed input are kept.
    /// </summary>
    [Activity(Label = "Cloud Installation", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, Theme = "@style/BraraNoThemeDesign")]
    public class CloudmaticCloudActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        #region Members

        TextInputLayout _txtCloudMaticId;
        TextInputLayout _txtCloudMaticUsername;
        TextInputLayout _txtCloudMaticPassword;
        Button _btnSave;
        Switch _switchAutoLogin;
        CheckBox _checkBoxPrivacy;
        TextView _lblError;
        TextView _lblPrivacy;

        /// <summary>
        /// Loaded lazily from SettingsRepository by whichever handler or saveAsync first finds it
        /// null; saveAsync sets NeedRefreshWebView on it.
        /// </summary>
        Settings _settings;

        /// <summary>
        /// Intent extra key whose string value is the Guid of an existing configuration; if it is
        /// missing or not accepted by VerifyGuid, a new configuration is created instead.
        /// </summary>
        public const string SMARTHOME_CONFIGURATION_ID = "SMARTHOME_CONFIGURATION_ID";

        /// <summary>
        /// Shared by every handler and by saveAsync; it stays null until fillControlsFromDbAsync
        /// assigns it, and the handlers ignore edits made before that.
        /// </summary>
        SmartHomeConfiguration _smartHomeConfiguration;
        /// <summary>
        /// Guid.Empty means no existing configuration was passed, so fillControlsFromDbAsync
        /// creates a new one with a fresh ID.
        /// </summary>
        Guid _smartHomeConfigurationId = Guid.Empty;

        #endregion Members

        #region Methods

        /// <summary>
        /// loadControls has to run before setupDefaultSettings and wireUpEvents because both
        /// dereference the view fields, and OnFillControls runs last so the handlers are already
        /// attached when the loaded values are written into the views.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create your application here
            SetContentView(Resource.Layout.CloudMaticInstallationGetCloudBasedCredentials);

            // Keeps the soft keyboard hidden when the screen opens, even though the ID field later
            // requests focus.
            this.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            Title = "Cloud Installation";

            // With no extras, the null-conditional chain passes null to VerifyGuid; the id is
            // taken only when the result matches the Guid pattern.
            if (EasyCrossHelper.VerifyGuid(Intent?.Extras?.GetString(SMARTHOME_CONFIGURATION_ID)) is Guid id)
            {
                _smartHomeConfigurationId = id;
            }

            loadControls();

            setupDefaultSettings();

            wireUpEvents();

            OnFillControls();
        }

        private void loadControls()
        {
            // The ?? keeps a view that was already found, so only the first four lookups can be
            // skipped; the switch, labels and checkbox are always looked up again.
            _txtCloudMaticId = _txtCloudMaticId ?? FindViewById<TextInputLayout>(Resource.Id.txtCloudMaticId);
            _txtCloudMaticUsername = _txtCloudMaticUsername ?? FindViewById<TextInputLayout>(Resource.Id.txtCloudMaticUsername);
            _txtCloudMaticPassword = _txtCloudMaticPassword ?? FindViewById<TextInputLayout>(Resource.Id.txtCloudMaticPassword);
            _btnSave = _btnSave ?? FindViewById<Button>(Resource.Id.btnSave);
            _switchAutoLogin = FindViewById<Switch>(Resource.Id.switchAutoLogin);
            _lblError = FindViewById<TextView>(Resource.Id.lblError);
            _lblPrivacy = FindViewById<TextView>(Resource.Id.lblPrivacy);
            _checkBoxPrivacy = FindViewById<CheckBox>(Resource.Id.checkBoxPrivacy);
        }

        private void setupDefaultSettings()
        {
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            var lblAutoLogin = FindViewById<TextView>(Resource.Id.lblAutoLogin);
            lblAutoLogin.Typeface = CustomClass.GetInstance().EASYFontRegular;

            var account = FindViewById<TextView>(Resource.Id.lblAccount);
            account.Typeface = CustomClass.GetInstance().EASYFontRegular;

            _btnSave.Typeface = CustomClass.GetInstance().EASYFontRegular;

            _txtCloudMaticId.Typeface = CustomClass.GetInstance().EASYFontRegular;
            _txtCloudMaticUsername.Typeface = CustomClass.GetInstance().EASYFontRegular;
            _txtCloudMaticPassword.Typeface = CustomClass.GetInstance().EASYFontRegular;

            _txtCloudMaticId.EditText.Typeface = CustomClass.GetInstance().EASYFontRegular;
            _txtCloudMaticUsername.EditText.Typeface = CustomClass.GetInstance().EASYFontRegular;
            _txtCloudMaticPassword.EditText.Typeface = CustomClass.GetInstance().EASYFontRegular;

            EasyCrossHelper.SetToolbarTitleEasyFont(SupportActionBar, toolbar, false);

            // Here the openedForSettings extra only changes the save button's caption.
            var isOpenedForSettings = Intent.GetBooleanExtra("openedForSettings", false);

            if (isOpenedForSettings)
            {
                _btnSave.Text = "SPEICHERN";
            }

            // The username and password fields start enabled or disabled from the switch's layout
            // state; when fillControlsFromDbAsync later sets the switch, CheckedChange updates
            // them.
            _txtCloudMaticUsername.Enabled = _switchAutoLogin.Checked;
            _txtCloudMaticUsername.EditText.Enabled = _switchAutoLogin.Checked;

            _txtCloudMaticPassword.Enabled = _switchAutoLogin.Checked;
            _txtCloudMaticPassword.EditText.Enabled = _switchAutoLogin.Checked;

            _lblPrivacy.MovementMethod = new LinkMovementMethod();
        }

        private void wireUpEvents()
        {
            // Writes the switch state into the configuration and enables the username and password
            // fields only while auto login is on; if the configuration is not loaded yet, the
            // fields keep their current enabled state.
            _switchAutoLogin.CheckedChange += async (sender, e) =>
            {
                if (_settings is null)
                    _settings = await SettingsRepository.GetAsync();

                if (_smartHomeConfiguration is null)
                    return;

                _smartHomeConfiguration.CloudMatic.IsAutoLoginActivated = _switchAutoLogin.Checked;

                _txtCloudMaticUsername.Enabled = _smartHomeConfiguration.CloudMatic.IsAutoLoginActivated;
                _txtCloudMaticUsername.EditText.Enabled = _smartHomeConfiguration.CloudMatic.IsAutoLoginActivated;

                _txtCloudMaticPassword.Enabled = _smartHomeConfiguration.CloudMatic.IsAutoLoginActivated;
                _txtCloudMaticPassword.EditText.Enabled = _smartHomeConfiguration.CloudMatic.IsAutoLoginActivated;
            };

            _btnSave.Click += async (sender, e) =>
            {
                await showProgressAndSaveAsync();
            };

            // The IME Next action on the ID field moves focus to the username field and places the
            // cursor after its existing text.
            _txtCloudMaticId.EditText.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Next)
                {
                    _txtCloudMaticUsername.EditText.RequestFocus();
                    _txtCloudMaticUsername.EditText.SetSelection(_txtCloudMaticUsername.EditText.Text.Length);
                }
            };

            _txtCloudMaticUsername.EditText.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Next)
                {
                    _txtCloudMaticPassword.EditText.RequestFocus();
                    _txtCloudMaticPassword.EditText.SetSelection(_txtCloudMaticPassword.EditText.Text.Length);
                }
            };

            // Pressing Done on the password field runs the same validate-and-save path as the save
            // button.
            _txtCloudMaticPassword.EditText.EditorAction += async (sender, e) =>
            {
                if (e.ActionId == ImeAction.Done)
                {
                    await showProgressAndSaveAsync();
                }
            };

            // EasyConvert.ToInt32 parses the typed ID into the configuration; every edit also
            // clears all field errors and the privacy label through removeError.
            _txtCloudMaticId.EditText.TextChanged += async (sender, e) =>
            {
                if (_settings is null)
                    _settings = await SettingsRepository.GetAsync();

                if (_smartHomeConfiguration is null)
                    return;

                _smartHomeConfiguration.CloudMatic.Id = EasyConvert.ToInt32(_txtCloudMaticId.EditText.Text);

                removeError();
            };

            _txtCloudMaticUsername.EditText.TextChanged += async (sender, e) =>
            {
                if (_settings is null)
                    _settings = await SettingsRepository.GetAsync();

                if (_smartHomeConfiguration is null)
                    return;

                _smartHomeConfiguration.CloudMatic.Username = EasyConvert.ToString(_txtCloudMaticUsername.EditText.Text);

                removeError();
            };

            _txtCloudMaticPassword.EditText.TextChanged += async (sender, e) =>
            {
                if (_settings is null)
                    _settings = await SettingsRepository.GetAsync();

                if (_smartHomeConfiguration is null)
                    return;

                _smartHomeConfiguration.CloudMatic.Password = EasyConvert.ToString(_txtCloudMaticPassword.EditText.Text);

                removeError();
            };
        }

        /// <summary>
        /// The save button stays disabled and a loading dialog is shown while validating and
        /// saving, and both are restored afterwards; it returns true either way. If validation
        /// fails, saveAsync is skipped and the errors set by validateData stay visible.
        /// </summary>
        private async Task<bool> showProgressAndSaveAsync()
        {
            if (CurrentFocus != null)
                HideKeyboard(CurrentFocus);

            _btnSave.Enabled = false;

            UserDialogs.Instance.ShowLoading("Daten werden überprüft ...");

            if (validateData())
            {
                await saveAsync();
            }

            _btnSave.Enabled = true;

            UserDialogs.Instance.HideLoading();

            return true;
        }

        /// <summary>
        /// On the main thread, this starts CloudMaticSmartHomeActivity with ClearTop and SingleTop
        /// plus needRefresh=true, so an instance already in the back stack is reused and the
        /// activities above it are removed. Both branches build the same intent. It returns false
        /// if any step throws.
        /// </summary>
        private async Task<bool> finishActivityAsync()
        {
            var result = await EasyCrossHelper.BeginInvokeOnMainThreadAsync(() =>
            {
                try
                {
                    var isOpenedForSettings = Intent.GetBooleanExtra("openedForSettings", false);

                    if (!isOpenedForSettings)
                    {
                        var myIntent = new Intent(this, typeof(CloudMaticSmartHomeActivity));
                        myIntent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

                        myIntent.PutExtra("needRefresh", true);

                        StartActivity(myIntent);
                    }
                    else
                    {
                        var intent = new Intent(this, typeof(CloudMaticSmartHomeActivity));
                        intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

                        intent.PutExtra("needRefresh", true);

                        StartActivity(intent);
                    }

                    OverridePendingTransition(Resource.Animation.fadeInOverride, Resource.Animation.fadeOutOverride);

                    return true;
                }
                catch
                {
                    return false;
                }
            });

            return result;
        }

        /// <summary>
        /// The toolbar's up arrow finishes the screen without saving, using the same fade
        /// transition as a successful save.
        /// </summary>
        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    this.Finish();

                    this.OverridePendingTransition(Resource.Animation.fadeInOverride, Resource.Animation.fadeOutOverride);
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The load is started and not awaited, so OnCreate returns right away and any exception
        /// from the load is not observed here.
        /// </summary>
        public void OnFillControls()
        {
            Task.Run(async () =>
            {
                await fillControlsFromDbAsync();
            });
        }

        /// <summary>
        /// Off the UI thread, this fetches the configuration by id or creates a new one, then fills
        /// the views on the main thread. Because _smartHomeConfiguration is assigned before the
        /// fill, each text it sets fires TextChanged, which writes the same value back into the
        /// configuration.
        /// </summary>
        private async Task<bool> fillControlsFromDbAsync()
        {
            var result = await Task.Run(async () =>
            {
                if (_smartHomeConfigurationId != Guid.Empty)
                {
                    _smartHomeConfiguration = await SmartHomeConfigurationRepository.Current.Get(_smartHomeConfigurationId);
                }
                else
                {
                    _smartHomeConfiguration = new SmartHomeConfiguration
                    {
                        ID = Guid.NewGuid()
                    };
                }

                await EasyCrossHelper.BeginInvokeOnMainThreadAsync(() =>
                {
                    // Values come from EssentialSettings only when the configuration has no ID yet
                    // and push data is available. For example, a new configuration with
                    // CloudMaticId "1234" shows "1234"; with an ID of 0 the field is empty. In
                    // either case, the last assignment in this branch sets the switch to the
                    // configuration's IsAutoLoginActivated.
                    if (_smartHomeConfiguration.CloudMatic.Id <= 0 && EssentialSettings.PushDataAvailable)
                    {
                        if (EasyConvert.ToInt32(EssentialSettings.CloudMaticId) != 0)
                        {
                            _txtCloudMaticId.EditText.Text = EasyConvert.ToString(EssentialSettings.CloudMaticId);
                            _switchAutoLogin.Checked = _smartHomeConfiguration.CloudMatic.IsAutoLoginActivated;
                        }
                        else
                        {
                            _txtCloudMaticId.EditText.Text = "";
                            _switchAutoLogin.Checked = true;
                        }

                        _txtCloudMaticUsername.EditText.Text = EasyConvert.ToString(EssentialSettings.CloudMaticUsername);
                        _txtCloudMaticPassword.EditText.Text = EasyConvert.ToString(EssentialSettings.CloudMaticPassword);
                        _switchAutoLogin.Checked = _smartHomeConfiguration.CloudMatic.IsAutoLoginActivated;
                    }
                    else
                    {
                        if (_smartHomeConfiguration.CloudMatic.Id > 0)
                        {
                            _switchAutoLogin.Checked = _smartHomeConfiguration.CloudMatic.IsAutoLoginActivated;
                            _txtCloudMaticId.EditText.Text = EasyConvert.ToString(_smartHomeConfiguration.CloudMatic.Id);
                        }
                        else
                        {
                            _txtCloudMaticId.EditText.Text = "";
                            _switchAutoLogin.Checked = true;
                        }

                        _txtCloudMaticUsername.EditText.Text = EasyConvert.ToString(_smartHomeConfiguration.CloudMatic.Username);
                        _txtCloudMaticPassword.EditText.Text = EasyConvert.ToString(_smartHomeConfiguration.CloudMatic.Password);
                    }


                    // Focuses the ID field and puts the cursor after its text.
                    _txtCloudMaticId.EditText.RequestFocus();
                    _txtCloudMaticId.EditText.SetSelection(_txtCloudMaticId.EditText.Text.Length);

                    // Shows the stored privacy acceptance; saveAsync sets that flag to true only
                    // after the login check and both saves succeed.
                    _checkBoxPrivacy.Checked = EssentialSettings.HasAcceptedPrivacySettings;

                    return true;
                });

                return true;
            });

            return result;
        }

        /// <summary>
        /// This returns false only when no configuration is loaded, and true otherwise, including
        /// after a failed login. The field values are read on the main thread before the network
        /// calls run on the background task.
        /// </summary>
        private async Task<bool> saveAsync()
        {
            var result = await Task.Run(async () =>
            {
                if (_settings is null)
                    _settings = await SettingsRepository.GetAsync();

                if (_smartHomeConfiguration is null)
                    return false;

                await EasyCrossHelper.BeginInvokeOnMainThreadAsync(() =>
                {
                    _smartHomeConfiguration.CloudMatic.Id = EasyConvert.ToInt32(_txtCloudMaticId.EditText.Text);
                    _smartHomeConfiguration.CloudMatic.Username = EasyConvert.ToString(_txtCloudMaticUsername.EditText.Text);
                    _smartHomeConfiguration.CloudMatic.Password = EasyConvert.ToString(_txtCloudMaticPassword.EditText.Text);
                    _smartHomeConfiguration.CloudMatic.IsAutoLoginActivated = _switchAutoLogin.Checked;

                    _settings.NeedRefreshWebView = true;

                    return true;
                });

                try
                {
                    // Key pinning hashes are fetched before the login check, and any exception
                    // from either call lands in the catch blocks below.
                    await ServicePointConfiguration.GetValidHashesFromKeyPinningServer();

                    // Zumindest die Login-Daten müssen erfolgreich geprüft werden
                    await EasyPushServerApi.CheckSmartHomeLoginDataAsync(_smartHomeConfiguration.CloudMatic.Id, _smartHomeConfiguration.CloudMatic.Username, _smartHomeConfiguration.CloudMatic.Password);

                    // These steps run only if the login check returned without throwing. They turn
                    // off the local connection, make this configuration active in both the
                    // repository settings and EssentialSettings, save it, and navigate away. If
                    // any step throws, the steps after it are skipped.
                    _smartHomeConfiguration.IsLocalConnectionActive = false;

                    var settings = await SettingsRepository.GetAsync();

                    settings.ActiveSmartHomeConfigurationId = _smartHomeConfiguration.ID;
                    EssentialSettings.ActiveSmartHomeConfigurationId = _smartHomeConfiguration.ID.ToString();

                    await SettingsRepository.SaveAsync(settings);

                    await SmartHomeConfigurationRepository.Current.Save(_smartHomeConfiguration);

                    EssentialSettings.HasAcceptedPrivacySettings = true;

                    await finishActivityAsync();
                }
                catch (EasyPushServerApi.GeneralErrorException ex)
                {
                    // Status codes -1 and -2 are shown as a failed login; every other status from
                    // this exception type shows a generic message.
                    if (ex.StatusCode == -1 || ex.StatusCode == -2)
                        setError("Der Login ist fehlgeschlagen");
                    else
                        setError("Fehler");
                }
                catch (Exception ex)
                {
                    // Any other exception's message is shown unchanged on all three fields.
                    setError(ex.Message);
                }

                return true;
            });

            return result;
        }

        /// <summary>
        /// Puts the same message on all three input layouts. Because it is called from the
        /// background save task, the change is posted to the main thread and not awaited.
        /// </summary>
        private void setError(string msg)
        {
            EasyCrossHelper.BeginInvokeOnMainThreadAsync(() =>
            {
                _txtCloudMaticId.ErrorEnabled = true;
                _txtCloudMaticUsername.ErrorEnabled = true;
                _txtCloudMaticPassword.ErrorEnabled = true;

                _txtCloudMaticId.Error = msg;
                _txtCloudMaticUsername.Error = msg;
                _txtCloudMaticPassword.Error = msg;

                return true;
            });
        }

        /// <summary>
        /// Clears the error state and text on all three layouts and empties the privacy label; this
        /// is posted to the main thread and not awaited.
        /// </summary>
        private void removeError()
        {
            EasyCrossHelper.BeginInvokeOnMainThreadAsync(() =>
            {
                _txtCloudMaticId.ErrorEnabled = false;
                _txtCloudMaticUsername.ErrorEnabled = false;
                _txtCloudMaticPassword.ErrorEnabled = false;

                _txtCloudMaticId.Error = "";
                _txtCloudMaticUsername.Error = "";
                _txtCloudMaticPassword.Error = "";

                _lblError.Text = "";

                return true;
            });
        }

        /// <summary>
        /// A value counts as empty if it is null, empty or whitespace only. Username and password
        /// are required only while auto login is switched on, and the privacy checkbox must be
        /// checked. For example, with the switch off, an ID of "  " and privacy checked, the result
        /// is false with an error only on the ID field.
        /// </summary>
        private bool validateData()
        {
            var result = true;

            if (string.IsNullOrWhiteSpace(_txtCloudMaticId.EditText.Text))
            {
                _txtCloudMaticId.ErrorEnabled = true;
                _txtCloudMaticId.Error = "Die CloudMatic ID darf nicht leer sein";
                result = false;
            }

            if (_switchAutoLogin.Checked)
            {
                if (string.IsNullOrWhiteSpace(_txtCloudMaticUsername.EditText.Text))
                {
                    _txtCloudMaticUsername.ErrorEnabled = true;
                    _txtCloudMaticUsername.Error = "Der CloudMatic Benutzername darf nicht leer sein";
                    result = false;
                }

                if (string.IsNullOrWhiteSpace(_txtCloudMaticPassword.EditText.Text))
                {
                    _txtCloudMaticPassword.ErrorEnabled = true;
                    _txtCloudMaticPassword.Error = "Das CloudMatic Passwort darf nicht leer sein";
                    result = false;
                }
            }

            if (!_checkBoxPrivacy.Checked)
            {
                result = false;

                _lblError.Text = "Bitte die Datenschutzerklärung akzeptieren";
            }
            else
                _lblError.Text = "";

            return result;
        }

        /// <summary>
        /// Hides the soft keyboard for the window holding the given view. A null view returns
        /// early, and any exception is swallowed.
        /// </summary>
        public void HideKeyboard(Android.Views.View pView)
        {
            try
            {
                if (pView == null)
                    return;

                InputMethodManager imm = GetSystemService(Context.InputMethodService) as InputMethodManager;
                imm.HideSoftInputFromWindow(pView.WindowToken, 0);
            }
            catch
            {
            }
        }

        #endregion Methods
    }
}
