/*
 * Collects the push-server account ID, username and password, the two push switches and the
 * privacy checkbox, then registers or unregisters the device with the push server. OnCreate reads
 * the edit-mode extra, then finds the views, styles the toolbar and labels, starts filling the
 * fields in the background, and attaches handlers. Field edits and switch toggles write straight
 * into EssentialSettings, while saving runs validateData and then saveAsync. saveAsync checks the
 * login, then registers with one retry or unregisters, and reports through a toast or field
 * errors. On success the screen either just closes in edit mode or opens the message list; back
 * and home hand PUSH_LOGIN_COMPLETED set to false to the caller.
 */
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using BraraNo.Shared;
using Google.Android.Material.TextField;
using System;
using System.Threading.Tasks;

namespace BraraNo.Droid
{
    [Activity(Theme = "@style/BraraNoThemeDesign")]
    public partial class PushLoginActivity : AppCompatActivity
    {
        public PushLoginActivity()
        {
        }

        /// <summary>
        /// Layout wrappers for the three login inputs; their EditText children hold the text, and
        /// the wrappers display the error messages set by validateData and setError.
        /// </summary>
        TextInputLayout _txtCloudMaticId;
        TextInputLayout _txtCloudMaticUsername;
        TextInputLayout _txtCloudMaticPassword;
        Button _btnSave;
        TextView _lblUniqueTag;
        Switch _switchPushMessagesActivated;
        Switch _switchGroupPushMessagesActivated;
        CheckBox _checkBoxPrivacy;
        TextView _lblError;
        TextView _lblPrivacy;
        /// <summary>
        /// Loaded on the first fillControlsFromDbAsync call and reused after that; only read there
        /// to reach the active smart-home configuration when no push data is stored.
        /// </summary>
        BraraNo.Shared.BL.Settings _settings;
        /// <summary>
        /// Intent extra key. PushMessagesActivity sets it to true from its settings item, which
        /// makes a successful save simply finish this screen instead of opening
        /// PushMessagesActivity.
        /// </summary>
        public const string EDIT_MODE = "EDIT_MODE";
        bool _editMode;
        /// <summary>
        /// Result-extra key added to the result intent when the user leaves by back or the toolbar
        /// home arrow; in this class it is only ever set to false.
        /// </summary>
        public const string PUSH_LOGIN_COMPLETED = "PUSH_LOGIN_COMPLETED";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Activity_PushLogin);
            this.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            Title = "EASY Push - Anmeldedaten";

            // A missing extra yields false, so a plain start takes the first-time path that ends
            // in PushMessagesActivity.
            _editMode = Intent.GetBooleanExtra(EDIT_MODE, false);

            // Order matters: the setup, fill and wiring steps all dereference the view fields that
            // OnLoadControls assigns, so it has to run first.
            OnLoadControls();
            OnSetupDefaultSettings();
            OnFillControls();
            OnWireUpEvents();
        }

        /// <summary>
        /// Hides the loading dialog and shows msg as a long toast on the current activity. The work
        /// is posted to the main thread because saveAsync calls this from a background task.
        /// </summary>
        void PushHandlerService_OnRegisterError(string msg)
        {
            EasyCrossHelper.BeginInvokeOnMainThreadAsync(() =>
            {
                UserDialogs.Instance.HideLoading();
                Toast.MakeText(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, msg, ToastLength.Long).Show();

                return true;
            });
        }

        /// <summary>
        /// Hides the loading dialog and toasts msg only when it isn't blank, so the default empty
        /// msg shows nothing. It then leaves this screen through finishActivityAsync.
        /// </summary>
        void PushHandlerService_OnSuccessfullyRegistered(string msg = "")
        {
            EasyCrossHelper.BeginInvokeOnMainThreadAsync(async () =>
            {
                UserDialogs.Instance.HideLoading();

                if (!string.IsNullOrWhiteSpace(msg))
                {
                    Toast.MakeText(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, msg, ToastLength.Long).Show();
                }

                await finishActivityAsync();

                return true;
            });
        }

        /// <summary>
        /// Returns true once the screen is finished, or false if any step threw. In edit mode the
        /// caller is already below on the stack, so finishing is enough. Otherwise
        /// PushMessagesActivity is started with ClearTop and SingleTop, so an instance already in
        /// the task is reused and the activities above it are cleared, and then this activity
        /// finishes.
        /// </summary>
        private async Task<bool> finishActivityAsync()
        {
            var done = await EasyCrossHelper.BeginInvokeOnMainThreadAsync(() =>
            {
                try
                {
                    if (_editMode)
                    {
                        Finish();
                    }
                    else
                    {
                        var intent = new Intent(this, typeof(PushMessagesActivity));
                        intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                        StartActivity(intent);
                        Finish();
                    }
                    // The same slide pair is used by the toolbar home path, and here it applies to
                    // both branches.
                    OverridePendingTransition(Resource.Animation.slide_out_left, Resource.Animation.slide_in_right);

                    return true;
                }
                catch
                {
                    return false;
                }

            });

            return done;
        }

        /// <summary>
        /// The first four lookups keep an already assigned view, so a repeated call leaves them as
        /// they are; the remaining views are looked up again on every call.
        /// </summary>
        public void OnLoadControls()
        {
            _txtCloudMaticId = _txtCloudMaticId ?? FindViewById<TextInputLayout>(Resource.Id.FieldEASYAccountID);
            _txtCloudMaticUsername = _txtCloudMaticUsername ?? FindViewById<TextInputLayout>(Resource.Id.FieldEASYAccountUsername);
            _txtCloudMaticPassword = _txtCloudMaticPassword ?? FindViewById<TextInputLayout>(Resource.Id.FieldEASYAccountPassword);
            _btnSave = _btnSave ?? FindViewById<Button>(Resource.Id.buttonSaveChanges);

            _switchPushMessagesActivated = FindViewById<Switch>(Resource.Id.switchPushMessage);
            _switchGroupPushMessagesActivated = FindViewById<Switch>(Resource.Id.switchGroupPushMessage);
            _lblUniqueTag = FindViewById<TextView>(Resource.Id.labelPushAccountCode);
            _checkBoxPrivacy = FindViewById<CheckBox>(Resource.Id.checkBoxPrivacy);
            _lblError = FindViewById<TextView>(Resource.Id.labelError);
            _lblPrivacy = FindViewById<TextView>(Resource.Id.labelAccountPrivacyLink);
        }

        /// <summary>
        /// Relies on OnLoadControls having run, because it reads _lblUniqueTag and _lblPrivacy.
        /// </summary>
        public void OnSetupDefaultSettings()
        {
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            _lblUniqueTag.Typeface = BraraNo.Shared.CustomClass.GetInstance().EASYFontRegular;

            var labelSwitchPushMessages = FindViewById<TextView>(Resource.Id.labelSwitchPushMessage);
            labelSwitchPushMessages.Typeface = BraraNo.Shared.CustomClass.GetInstance().EASYFontRegular;

            var labelActivation = FindViewById<TextView>(Resource.Id.labelActivation);
            labelActivation.Typeface = BraraNo.Shared.CustomClass.GetInstance().EASYFontRegular;

            var labelAccountError = FindViewById<TextView>(Resource.Id.labelAccountError);
            labelAccountError.Typeface = BraraNo.Shared.CustomClass.GetInstance().EASYFontRegular;

            EasyCrossHelper.SetToolbarTitleEasyFont(SupportActionBar, toolbar, false);

            // LinkMovementMethod lets the links inside the privacy label's text react to taps.
            _lblPrivacy.MovementMethod = new Android.Text.Method.LinkMovementMethod();
        }

        /// <summary>
        /// Fire-and-forget: OnCreate continues before the fields are filled.
        /// fillControlsFromDbAsync posts all of its view writes to the main thread.
        /// </summary>
        public void OnFillControls()
        {
            Task.Run(async () =>
            {
                await fillControlsFromDbAsync();
            });
        }

        public void OnWireUpEvents()
        {
            // The keyboard Next action moves focus from ID to username to password and places the
            // cursor after the existing text; Done on the password field saves, like the button.
            _txtCloudMaticId.EditText.EditorAction += (sender, e) =>
            {
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Next)
                {
                    _txtCloudMaticUsername.EditText.RequestFocus();
                    _txtCloudMaticUsername.EditText.SetSelection(_txtCloudMaticUsername.EditText.Text.Length);
                }
            };

            _txtCloudMaticUsername.EditText.EditorAction += (sender, e) =>
            {
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Next)
                {
                    _txtCloudMaticPassword.EditText.RequestFocus();
                    _txtCloudMaticPassword.EditText.SetSelection(_txtCloudMaticPassword.EditText.Text.Length);
                }
            };

            _txtCloudMaticPassword.EditText.EditorAction += async (sender, e) =>
            {
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                {
                    await showProgressAndSaveAsync();
                }
            };

            // Each keystroke immediately writes the converted field value into EssentialSettings,
            // before any validation or save. It also clears every field error and the error label
            // through removeError.
            _txtCloudMaticId.EditText.TextChanged += (sender, e) =>
            {
                BraraNo.Shared.DAL.EssentialSettings.CloudMaticId = BraraNo.Shared.EasyConvert.ToInt32(_txtCloudMaticId.EditText.Text);
                removeError();
            };
            _txtCloudMaticUsername.EditText.TextChanged += (sender, e) =>
            {
                BraraNo.Shared.DAL.EssentialSettings.CloudMaticUsername = BraraNo.Shared.EasyConvert.ToString(_txtCloudMaticUsername.EditText.Text);
                removeError();
            };
            _txtCloudMaticPassword.EditText.TextChanged += (sender, e) =>
            {
                BraraNo.Shared.DAL.EssentialSettings.CloudMaticPassword = BraraNo.Shared.EasyConvert.ToString(_txtCloudMaticPassword.EditText.Text);
                removeError();
            };

            // showProgressAndSaveAsync disables this button while the save runs and enables it
            // again afterwards.
            _btnSave.Click += async (sender, e) =>
            {
                await showProgressAndSaveAsync();
            };

            // A toggle stores the new state at once, but registration with the push server only
            // changes on save. The controls are then refilled, so the API-key label follows the
            // new value when push data is available.
            _switchPushMessagesActivated.CheckedChange += async (sender, e) =>
            {
                await Task.Run(async () =>
                {
                    BraraNo.Shared.DAL.EssentialSettings.PushMessagesActivated = _switchPushMessagesActivated.Checked;

                    await fillControlsFromDbAsync();
                    return true;
                });
            };

            _switchGroupPushMessagesActivated.CheckedChange += async (sender, e) =>
            {
                await Task.Run(async () =>
                {
                    BraraNo.Shared.DAL.EssentialSettings.GroupPushMessages = _switchGroupPushMessagesActivated.Checked;

                    await fillControlsFromDbAsync();
                    return true;
                });
            };

            _lblUniqueTag.Click += LabelUniqueTag_Click;
        }

        /// <summary>
        /// Always returns true. The loading dialog is shown before validation. The button is
        /// enabled again and the dialog hidden after validation fails or saveAsync finishes.
        /// </summary>
        async Task<bool> showProgressAndSaveAsync()
        {
            _btnSave.Enabled = false;

            UserDialogs.Instance.ShowLoading("Registrierung am PUSH-Server wird durchgeführt...");

            if (validateData())
            {
                await saveAsync();
            }

            _btnSave.Enabled = true;
            UserDialogs.Instance.HideLoading();

            return true;
        }

        /// <summary>
        /// Fills only fields that are still blank, so text the user has already typed survives a
        /// refill. When PushDataAvailable is set, values come from EssentialSettings; otherwise
        /// they come from the active smart-home configuration's CloudMatic values, if one is
        /// active; otherwise from nowhere. An ID that converts to 0 becomes an empty field, so a
        /// stored 0 leaves the box blank rather than showing 0.
        /// </summary>
        async Task<bool> fillControlsFromDbAsync()
        {
            var done = await Task.Run(async () =>
            {
                if (_settings == null)
                {
                    _settings = await BraraNo.Shared.DAL.SettingsRepository.GetAsync();
                }

                await EasyCrossHelper.BeginInvokeOnMainThreadAsync(async () =>
                {
                    if (BraraNo.Shared.DAL.EssentialSettings.PushDataAvailable)
                    {
                        if (string.IsNullOrWhiteSpace(_txtCloudMaticId.EditText.Text))
                        {
                            if (BraraNo.Shared.EasyConvert.ToInt32(BraraNo.Shared.DAL.EssentialSettings.CloudMaticId) != 0)
                            {
                                _txtCloudMaticId.EditText.Text = BraraNo.Shared.EasyConvert.ToString(BraraNo.Shared.DAL.EssentialSettings.CloudMaticId);
                            }
                            else
                            {
                                _txtCloudMaticId.EditText.Text = "";
                            }
                        }
                        if (string.IsNullOrWhiteSpace(_txtCloudMaticUsername.EditText.Text))
                        {
                            _txtCloudMaticUsername.EditText.Text = BraraNo.Shared.EasyConvert.ToString(BraraNo.Shared.DAL.EssentialSettings.CloudMaticUsername);
                        }
                        if (string.IsNullOrWhiteSpace(_txtCloudMaticPassword.EditText.Text))
                        {
                            _txtCloudMaticPassword.EditText.Text = BraraNo.Shared.EasyConvert.ToString(BraraNo.Shared.DAL.EssentialSettings.CloudMaticPassword);
                        }

                        // Shows "API-KEY: " followed by the device tag only when push is on and a
                        // tag exists; in every other case the label shows a dash.
                        if (BraraNo.Shared.DAL.EssentialSettings.PushMessagesActivated && !string.IsNullOrWhiteSpace(BraraNo.Shared.DAL.EssentialSettings.DeviceUniqueTag))
                        {
                            _lblUniqueTag.Text = "API-KEY: " + BraraNo.Shared.DAL.EssentialSettings.DeviceUniqueTag;
                        }
                        else
                        {
                            _lblUniqueTag.Text = "-";
                        }

                        // The switches are only loaded from stored values in this branch; in the
                        // other branches they keep whatever state they already have.
                        _switchPushMessagesActivated.Checked = BraraNo.Shared.DAL.EssentialSettings.PushMessagesActivated;
                        _switchGroupPushMessagesActivated.Checked = BraraNo.Shared.DAL.EssentialSettings.GroupPushMessages;
                    }
                    else if (_settings.IsSmartHomeConfigurationActive)
                    {
                        var smarthomeConfiguration = await BraraNo.Shared.DAL.SmartHomeConfigurationRepository.Current.Get(_settings.ActiveSmartHomeConfigurationId);

                        if (string.IsNullOrWhiteSpace(_txtCloudMaticId.EditText.Text))
                        {
                            if (BraraNo.Shared.EasyConvert.ToInt32(smarthomeConfiguration.CloudMatic.Id) != 0)
                            {
                                _txtCloudMaticId.EditText.Text = BraraNo.Shared.EasyConvert.ToString(smarthomeConfiguration.CloudMatic.Id);
                            }
                            else
                            {
                                _txtCloudMaticId.EditText.Text = "";
                            }
                        }
                        if (string.IsNullOrWhiteSpace(_txtCloudMaticUsername.EditText.Text))
                        {
                            _txtCloudMaticUsername.EditText.Text = BraraNo.Shared.EasyConvert.ToString(smarthomeConfiguration.CloudMatic.Username);
                        }
                        if (string.IsNullOrWhiteSpace(_txtCloudMaticPassword.EditText.Text))
                        {
                            _txtCloudMaticPassword.EditText.Text = BraraNo.Shared.EasyConvert.ToString(smarthomeConfiguration.CloudMatic.Password);
                        }
                    }


                    // Runs whichever branch was taken. Focus goes to the ID field with the cursor
                    // at the end, and the checkbox mirrors the stored privacy acceptance.
                    _txtCloudMaticId.EditText.RequestFocus();
                    _txtCloudMaticId.EditText.SetSelection(_txtCloudMaticId.EditText.Text.Length);

                    _checkBoxPrivacy.Checked = BraraNo.Shared.DAL.EssentialSettings.HasAcceptedPrivacySettings;

                    return true;
                });

                return true;
            });

            return done;
        }

        /// <summary>
        /// First copies the view values into EssentialSettings on the main thread, because
        /// everything after that runs on a background task. Privacy acceptance is stored only when
        /// no exception was thrown, even if registration returned false. Any exception ends up
        /// under the fields through setError. Always returns true.
        /// </summary>
        private async Task<bool> saveAsync()
        {
            var done = await Task.Run(async () =>
            {
                await EasyCrossHelper.BeginInvokeOnMainThreadAsync(() =>
                {
                    BraraNo.Shared.DAL.EssentialSettings.CloudMaticId = BraraNo.Shared.EasyConvert.ToInt32(_txtCloudMaticId.EditText.Text);
                    BraraNo.Shared.DAL.EssentialSettings.CloudMaticUsername = BraraNo.Shared.EasyConvert.ToString(_txtCloudMaticUsername.EditText.Text);
                    BraraNo.Shared.DAL.EssentialSettings.CloudMaticPassword = BraraNo.Shared.EasyConvert.ToString(_txtCloudMaticPassword.EditText.Text);

                    BraraNo.Shared.DAL.EssentialSettings.PushMessagesActivated = _switchPushMessagesActivated.Checked;
                    BraraNo.Shared.DAL.EssentialSettings.GroupPushMessages = _switchGroupPushMessagesActivated.Checked;

                    return true;
                });

                try
                {
                    if (BraraNo.Shared.DAL.EssentialSettings.PushMessagesActivated)
                    {
                        // When the login check fails it throws, which skips registration and jumps
                        // to the catch blocks below.
                        await BraraNo.Shared.Services.EasyPushServerApi.CheckLoginDataAsync(
                            BraraNo.Shared.DAL.EssentialSettings.CloudMaticId,
                            BraraNo.Shared.DAL.EssentialSettings.CloudMaticUsername,
                            BraraNo.Shared.DAL.EssentialSettings.CloudMaticPassword);

                        // Registration is tried a second time after a 1000 ms delay. If both
                        // attempts return false, the error toast is shown and the screen stays
                        // open.
                        var registered = await RegistrationHelper.RegisterPush(this);
                        if (!registered)
                        {
                            await Task.Delay(1000);
                            registered = await RegistrationHelper.RegisterPush(this);
                        }

                        if (registered)
                        {
                            PushHandlerService_OnSuccessfullyRegistered("Erfolgreich am Push-Server registriert.");
                        }
                        else
                        {
                            PushHandlerService_OnRegisterError("Allgemeiner Fehler, bitte später nochmal versuchen.");
                        }
                    }
                    else
                    {
                        // The unregistration result is not checked; reaching the next line counts
                        // as success and leaves the screen.
                        await RegistrationHelper.UnRegisterPush(this);

                        PushHandlerService_OnSuccessfullyRegistered("Erfolgreich vom Push-Server abgemeldet.");
                    }

                    BraraNo.Shared.DAL.EssentialSettings.HasAcceptedPrivacySettings = true;
                }
                catch (BraraNo.Shared.Services.EasyPushServerApi.LoginFailedException ex)
                {
                    // Login failures and all other exceptions are handled alike: the exception
                    // message is shown under all three fields.
                    setError(ex.Message);
                }
                catch (Exception ex)
                {
                    setError(ex.Message);
                }

                return true;
            });

            return done;
        }

        /// <summary>
        /// Shows msg under all three input fields at once, posted to the main thread; the privacy
        /// error label is left unchanged.
        /// </summary>
        private void setError(string msg)
        {
            BraraNo.Shared.EasyCrossHelper.BeginInvokeOnMainThreadAsync(() =>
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
        /// Clears the errors on all three fields and the privacy error label; it is called on every
        /// text change in any of the fields.
        /// </summary>
        private void removeError()
        {
            BraraNo.Shared.EasyCrossHelper.BeginInvokeOnMainThreadAsync(() =>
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
        /// Checks every rule instead of stopping at the first failure, so each empty field gets its
        /// own message in one pass. An unchecked privacy box also fails validation and fills the
        /// error label, while a checked box clears that label.
        /// </summary>
        private bool validateData()
        {
            var validated = true;

            if (string.IsNullOrWhiteSpace(_txtCloudMaticId.EditText.Text))
            {
                _txtCloudMaticId.ErrorEnabled = true;
                _txtCloudMaticId.Error = "Die CloudMatic ID darf nicht leer sein";

                validated = false;
            }

            if (string.IsNullOrWhiteSpace(_txtCloudMaticUsername.EditText.Text))
            {
                _txtCloudMaticUsername.ErrorEnabled = true;
                _txtCloudMaticUsername.Error = "Der CloudMatic Benutzername darf nicht leer sein";

                validated = false;
            }

            if (string.IsNullOrWhiteSpace(_txtCloudMaticPassword.EditText.Text))
            {
                _txtCloudMaticPassword.ErrorEnabled = true;
                _txtCloudMaticPassword.Error = "Das CloudMatic Passwort darf nicht leer sein";

                validated = false;
            }

            if (!_checkBoxPrivacy.Checked)
            {
                validated = false;
                _lblError.Text = "Bitte die Datenschutzerklärung akzeptieren";
            }
            else
            {
                _lblError.Text = "";
            }

            return validated;
        }

        /// <summary>
        /// Hides the soft keyboard for pView's window. It does nothing for a null view and swallows
        /// any exception from the system service lookup or the hide call.
        /// </summary>
        public void HideKeyboard(View pView)
        {
            try
            {
                if (pView == null) { return; }

                var inputMethodManager = GetSystemService(Context.InputMethodService) as InputMethodManager;
                inputMethodManager.HideSoftInputFromWindow(pView.WindowToken, HideSoftInputFlags.None);
            }
            catch { }
        }

        /// <summary>
        /// The Back key sets an OK result that carries PUSH_LOGIN_COMPLETED as false for the
        /// caller. It then defers to the base key handling.
        /// </summary>
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back)
            {
                var resultIntent = new Intent(this, typeof(CloudMaticSmartHomeActivity));
                resultIntent.PutExtra(PUSH_LOGIN_COMPLETED, false);
                SetResult(Result.Ok, resultIntent);
            }

            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// The toolbar up arrow gives the same false result as the Back key, then finishes with the
        /// slide animation.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    var resultIntent = new Intent(this, typeof(CloudMaticSmartHomeActivity));
                    resultIntent.PutExtra(PUSH_LOGIN_COMPLETED, false);
                    SetResult(Result.Ok, resultIntent);
                    Finish();
                    OverridePendingTransition(Resource.Animation.slide_out_left, Resource.Animation.slide_in_right);
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }


    }
}
