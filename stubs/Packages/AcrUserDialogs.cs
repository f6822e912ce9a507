// Stand-in for the Acr.UserDialogs package (not served here): the alert, confirm and loading
// dialogs the app calls. Each one is shown as an Android.App.AlertDialog on the UI thread (so the
// host sees it in AndroidStub.Device.Dialogs), and the async calls finish when the user presses
// a button.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Acr.UserDialogs
{
    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = UserDialogs.DefaultOkText;
        public string CancelText { get; set; } = UserDialogs.DefaultCancelText;
        public Action<bool> OnAction { get; set; }
    }

    public interface IUserDialogs
    {
        void Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null);
        void Confirm(ConfirmConfig config);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
        void ShowLoading(string title = null);
        void HideLoading();
    }

    public static class UserDialogs
    {
        internal const string DefaultOkText = "Ok";
        internal const string DefaultCancelText = "Cancel";
        static IUserDialogs instance;

        /// <summary>Called from the first activity; later dialogs go to the foreground activity.</summary>
        public static void Init(Activity activity)
        {
            instance = new UserDialogsImpl(activity);
        }

        public static IUserDialogs Instance =>
            instance ?? throw new ArgumentException("In android, you must call UserDialogs.Init(Activity) from your first activity");
    }

    sealed class UserDialogsImpl : IUserDialogs
    {
        readonly Activity initActivity;
        AlertDialog loading;

        public UserDialogsImpl(Activity activity) { initActivity = activity; }

        Activity TopActivity => AndroidStub.Device.Top ?? initActivity;

        // Queued to the UI thread in call order, so a HideLoading never overtakes its ShowLoading.
        static void OnUi(Action action) => AndroidStub.Device.Post(action);

        public void Alert(string message, string title = null, string okText = null) =>
            OnUi(() => Show(title, message, okText ?? UserDialogs.DefaultOkText, null, null));

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            OnUi(() => Show(title, message, okText ?? UserDialogs.DefaultOkText, null, ok => done.TrySetResult(ok)));
            return done.Task;
        }

        public void Confirm(ConfirmConfig config) =>
            OnUi(() => Show(config.Title, config.Message, config.OkText ?? UserDialogs.DefaultOkText,
                config.CancelText ?? UserDialogs.DefaultCancelText, config.OnAction));

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            OnUi(() => Show(title, message, okText ?? UserDialogs.DefaultOkText,
                cancelText ?? UserDialogs.DefaultCancelText, ok => done.TrySetResult(ok)));
            return done.Task;
        }

        /// <summary>
        /// The real library shows a progress spinner for this, while here it is a plain alert
        /// dialog holding only the title, with no spinner or buttons; a second call while it is up
        /// only changes its title.
        /// </summary>
        public void ShowLoading(string title = null) => OnUi(() =>
        {
            bool shown;
            lock (AndroidStub.Device.Dialogs) shown = loading != null && loading.IsShowing && AndroidStub.Device.Dialogs.Contains(loading);
            if (shown)
            {
                loading.SetTitle(title ?? "");
                return;
            }
            loading = new AlertDialog.Builder(TopActivity).Create();
            loading.SetTitle(title ?? "");
            loading.Show();
        });

        public void HideLoading() => OnUi(() =>
        {
            loading?.Dismiss();
            loading = null;
        });

        void Show(string title, string message, string okText, string cancelText, Action<bool> onAction)
        {
            var builder = new AlertDialog.Builder(TopActivity);
            builder.SetMessage(message ?? "");
            builder.SetPositiveButton(okText, (EventHandler<DialogClickEventArgs>)((s, e) => onAction?.Invoke(true)));
            if (cancelText != null)
                builder.SetNegativeButton(cancelText, (EventHandler<DialogClickEventArgs>)((s, e) => onAction?.Invoke(false)));
            var dialog = builder.Create();
            if (title != null)
                dialog.SetTitle(title);
            dialog.Show();
        }
    }
}
