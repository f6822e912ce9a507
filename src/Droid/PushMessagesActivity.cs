/*
 * Shows the list of stored push messages. Each time the screen resumes, it clears posted
 * notifications, fetches messages missed on the server, rebuilds the list, resets the stored badge
 * count to 0 and registers for push again, with a loading dialog around all of it. While the
 * activity lives, it also rebuilds the list whenever the repository reports a new entry. The
 * settings menu item opens PushLoginActivity in edit mode, and PushMessageAdapter renders one row
 * per message or a single placeholder row when there are none.
 */
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using BraraNo.Shared;
using BraraNo.Shared.BL;
using BraraNo.Shared.DAL;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BraraNo.Droid
{
    /// <summary>
    /// SingleTop lets an intent with SingleTop, such as the one from PushLoginActivity, reuse an
    /// instance already on top. Exported with an intent filter on the OPEN_ACTIVITY_1 action, so
    /// that action can start it as well as an explicit class intent.
    /// </summary>
    [Activity(Label = "EASY Push", Theme = "@style/BraraNoThemeDesign", LaunchMode = LaunchMode.SingleTop, Exported = true)]
    [IntentFilter(new[] { "OPEN_ACTIVITY_1" }, Categories = new[] { "@PACKAGE_NAME@", Intent.CategoryDefault })]
    public class PushMessagesActivity : AppCompatActivity
    {
        ListView _pushMessageListView;
        private List<PushMessage> _pushMessages;
        PushMessageAdapter _pushMessageAdapter;
        // Kept in a field so that OnDestroy can unsubscribe exactly the same delegate from the
        // repository event.
        PushMessageRepository.OnNewEntryEvent _onNewEntry;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Activity_PushMessages);
            this.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            Title = "EASY Push - Nachrichten";

            LoadControls();
            SetupDefaultSettings();
            WireUpEvents();
        }

        // async void: the framework does not await it, so the loading steps continue after
        // OnResume has returned. An exception in any step shows an alert and skips the remaining
        // steps, and the loading dialog is hidden either way.
        protected override async void OnResume()
        {
            base.OnResume();

            try
            {
                try
                {
                    UserDialogs.Instance.ShowLoading("Nachrichten werden geladen ...");

                    var notificationManager = NotificationManagerCompat.From(this);
                    // Cancels every notification this app has posted before the messages are shown
                    // in the list.
                    notificationManager.CancelAll();

                    await PushMessage.GetAndStoreMissedPushMessagesFromServer();
                    await RefreshListAsync();


                    var settings = await SettingsRepository.GetAsync();
                    // The badge count is reset only after fetching and refreshing have succeeded,
                    // because any earlier exception skips this step.
                    settings.CurrentBadgeNo = 0;
                    await SettingsRepository.SaveAsync(settings);

                    await RegistrationHelper.RegisterPush(this);


                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert("Fehler beim Abrufen der Nachrichten: " + ex.Message);
                }
                finally
                {
                    UserDialogs.Instance.HideLoading();
                }
            }
            catch { /* for the case, device is rotated to fast */}
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribing stops the repository event from calling RefreshListAsync for this
            // destroyed activity.
            PushMessageRepository.OnNewEntry -= _onNewEntry;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    OverridePendingTransition(Resource.Animation.slide_out_left, Resource.Animation.slide_in_right);
                    return true;

                // Opens the login screen with EDIT_MODE true, so a successful save there just
                // finishes and returns to this list.
                case Resource.Id.action_settings:
                    var intent = new Intent(this, typeof(PushLoginActivity));
                    intent.PutExtra(PushLoginActivity.EDIT_MODE, true);
                    StartActivity(intent);
                    OverridePendingTransition(Resource.Animation.slide_in_left2, Resource.Animation.slide_out_right2);
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.AnlageMenu, menu);

            CustomTypefaceSpan.ApplyFontToMenu(menu);

            return true;
        }

        #region Support Methods

        void LoadControls()
        {
            _pushMessageListView = FindViewById<ListView>(Resource.Id.listViewItems);
        }

        void SetupDefaultSettings()
        {
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            FindViewById<TextView>(Resource.Id.balanceAmountDateLabel).Typeface = BraraNo.Shared.CustomClass.GetInstance().EASYFontRegular;

            EasyCrossHelper.SetToolbarTitleEasyFont(SupportActionBar, toolbar, false);
        }

        void WireUpEvents()
        {
            // Every new entry stored in the repository rebuilds the whole adapter, not just one
            // row. OnDestroy unsubscribes again.
            _onNewEntry = async newEntry =>
            {
                await RefreshListAsync();
            };
            PushMessageRepository.OnNewEntry += _onNewEntry;
        }

        // Builds a new adapter over the freshly loaded list rather than updating the old one; the
        // adapter is assigned to the list view on the main thread. Always returns true.
        async Task<bool> RefreshListAsync()
        {
            _pushMessages = await PushMessageRepository.GetAllAsync();

            await EasyCrossHelper.BeginInvokeOnMainThreadAsync(() =>
            {
                _pushMessageAdapter = new PushMessageAdapter(_pushMessages);
                _pushMessageListView.Adapter = _pushMessageAdapter;

                return true;
            });

            return true;
        }

        #endregion
    }



    /// <summary>
    /// Adapter for the message list. A null or empty list is replaced by a one-element list holding
    /// a sentinel message, so Count is 1 and GetView shows the no-messages layout instead of an
    /// empty list.
    /// </summary>
    public class PushMessageAdapter : BaseAdapter
    {
        private List<PushMessage> _pushMessages;
        /// <summary>
        /// Sentinel value for Message that marks the placeholder row; GetView compares against it.
        /// </summary>
        public const string NO_PUSH_MESSAGES = "d90da35b-948a-4877-8aba-debbbec869e2";

        public PushMessageAdapter(List<PushMessage> pushMessages)
        {
            if (pushMessages == null || pushMessages.Count <= 0)
            {
                _pushMessages = new List<PushMessage> { new PushMessage { Message = NO_PUSH_MESSAGES } };
            }
            else
            {
                _pushMessages = pushMessages;
            }
        }

        public override int Count
        {
            get { return _pushMessages.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        /// <summary>
        /// The row id is simply the position.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// returns a view to show a item in the ListView
        /// </summary>
        /// <param name="position">the requested element</param>
        public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
        {
            // Only element 0 is checked. With the sentinel list there is exactly one row, and it
            // gets the no-messages layout.
            if (_pushMessages[0].Message == NO_PUSH_MESSAGES)
            {
                return convertView ?? Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.LayoutInflater.Inflate(Resource.Layout.ListviewItem_NoPushMessagesAvailable, parent, false);
            }

            var view = convertView ?? Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.LayoutInflater.Inflate(Resource.Layout.ListviewItem_PushMessages, parent, false);

            var pushMessageLabel = view.FindViewById<TextView>(Resource.Id.labelPushMessage);
            var pushMessageDateLabel = view.FindViewById<TextView>(Resource.Id.labelPushMessageDate);
            var pushMessageTitleLabel = view.FindViewById<TextView>(Resource.Id.labelPushMessageTitle);

            // Fonts are applied again on every call, so recycled rows get them as well.
            pushMessageTitleLabel.Typeface = BraraNo.Shared.CustomClass.GetInstance().EASYFontRegular;
            pushMessageLabel.Typeface = BraraNo.Shared.CustomClass.GetInstance().EASYFontRegular;
            pushMessageDateLabel.Typeface = BraraNo.Shared.CustomClass.GetInstance().EASYFontItalic;

            var pushMessage = _pushMessages[position];

            pushMessageTitleLabel.Text = pushMessage.EventTitle;
            pushMessageLabel.Text = pushMessage.Message;
            // ServerDateReceived is passed twice: {0:d} renders the short date and {1:T} the long
            // time with seconds, both in the current culture.
            pushMessageDateLabel.Text = string.Format("Am {0:d} um {1:T} Uhr", EasyConvert.ToDateTime(pushMessage.ServerDateReceived), EasyConvert.ToDateTime(pushMessage.ServerDateReceived));

            return view;
        }

    }
}
