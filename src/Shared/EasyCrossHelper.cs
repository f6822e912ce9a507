using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Widget;
using Xamarin.Essentials;

namespace BraraNo.Shared
{
    /// <summary>
    /// Helpers shared by the screens and the entities.
    /// </summary>
    public static class EasyCrossHelper
    {
        /// <summary>
        /// A Guid, or a text (also a raw JSON text) that parses as one, gives that Guid. Anything
        /// else, including null and an empty text, gives null.
        /// </summary>
        public static Guid? VerifyGuid(this object value)
        {
            if (value is Guid guid)
            {
                return guid;
            }

            return Guid.TryParse(EasyConvert.ToString(value).Trim(), out guid) ? guid : (Guid?)null;
        }

        /// <summary>
        /// Runs func on the main thread: at once when called there, else posted to it. The task
        /// ends with the result, or with the exception func threw.
        /// </summary>
        public static Task<T> BeginInvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (MainThread.IsMainThread)
            {
                try
                {
                    return Task.FromResult(func());
                }
                catch (Exception ex)
                {
                    return Task.FromException<T>(ex);
                }
            }

            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    completion.SetResult(func());
                }
                catch (Exception ex)
                {
                    completion.SetException(ex);
                }
            });
            return completion.Task;
        }

        /// <summary>
        /// Like the other form, for async work started on the main thread; the task ends when that
        /// work has ended.
        /// </summary>
        public static async Task<T> BeginInvokeOnMainThreadAsync<T>(Func<Task<T>> func)
        {
            var started = await BeginInvokeOnMainThreadAsync<Task<T>>(() => func());
            return await started;
        }

        /// <summary>
        /// Puts the EASY font on the toolbar's title, the text view that shows the title the action
        /// bar took from the activity. With titleOnly false every text view of the toolbar gets it.
        /// </summary>
        public static void SetToolbarTitleEasyFont(AndroidX.AppCompat.App.ActionBar supportActionBar, AndroidX.AppCompat.Widget.Toolbar toolbar, bool titleOnly = true)
        {
            if (toolbar == null)
            {
                return;
            }

            var title = supportActionBar?.Title;
            for (int i = 0; i < toolbar.ChildCount; i++)
            {
                if (toolbar.GetChildAt(i) is TextView textView && (!titleOnly || textView.Text == title))
                {
                    textView.Typeface = CustomClass.GetInstance().EASYFontRegular;
                }
            }
        }

        /// <summary>
        /// Blocking GET of the page at url; returns its text, also for an error status (devices
        /// answer errors as text). A timeout (milliseconds) or a failed connection throws.
        /// </summary>
        public static string HttpGetRequest(string url, int timeout = 10000)
        {
            using (var client = new HttpClient() { Timeout = TimeSpan.FromMilliseconds(timeout) })
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            using (var response = client.Send(request, HttpCompletionOption.ResponseContentRead, CancellationToken.None))
            {
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }
    }
}
