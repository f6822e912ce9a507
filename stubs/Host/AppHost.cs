// The Android host: a stand-in doing Android's part for the app. It loads the app, creates its
// [Application] class, starts the MainLauncher activity, carries out a user's actions (tap, type, keyboard action key,
// check, list row, menu, drawer, back, dialog answer, start, web view load, file choice, wait) and describes
// what the screen shows after each. Used by Program (stdin/stdout) and by tests in process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidStub;

namespace BraraNo.Host
{
    public sealed class AppHost
    {
        static readonly Assembly App = typeof(BraraNo.Droid.Resource).Assembly;

        int toastsSeen, intentsSeen, errorsSeen, scriptsSeen;
        WebView scriptsOf;

        public Application Application { get; private set; }

        /// <summary>
        /// Sets up the device (resources, data folder, loopback servers), creates the app's
        /// [Application] class, calls OnCreate, starts the MainLauncher activity and waits idle.
        /// </summary>
        public void Start(string dataDir, string cloudServerUrl = "http://127.0.0.1:8090", string startPackageServerUrl = "http://127.0.0.1:8091")
        {
            dataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(dataDir);
            // A fresh app process: nothing running, the store read again from the data folder.
            Device.Reset();
            BraraNo.Shared.DL.MarcelloDatabase.Reset();
            var appDir = Path.GetDirectoryName(App.Location);
            Device.ResourceClass = typeof(BraraNo.Droid.Resource);
            Device.ResourceDir = Path.Combine(appDir, "Resources");
            Device.AssetsDir = Path.Combine(appDir, "Assets");
            Device.DataDir = dataDir;
            BraraNo.Shared.DL.MarcelloDatabase.DataFolder = dataDir;
            // Every server the app talks to is a loopback stand-in (stubs/Servers).
            BraraNo.Shared.DAL.EssentialSettings.EasyServerUrl = cloudServerUrl;
            BraraNo.Shared.DAL.EssentialSettings.StartPackageServerUrl = startPackageServerUrl;
            MarkSeen();

            var applicationType = App.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            // As Android does: the managed object of the Java instance, then OnCreate before any activity.
            Application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            Device.Run(() => Application.OnCreate());

            var launcher = App.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Device.Start(launcher);
            WaitPastLauncher(launcher);
        }

        // The launcher (splash screen) prepares the data in the background, then opens the next
        // screen; the user waits for that, as on a device.
        static void WaitPastLauncher(Type launcher)
        {
            for (int i = 0; launcher != null && i < 300 && Device.Run(() => Device.Top)?.GetType() == launcher; i++)
                Thread.Sleep(50);
            Idle();
        }

        /// <summary>Records seen so far are not reported again as new.</summary>
        public void MarkSeen()
        {
            lock (Device.Toasts) toastsSeen = Device.Toasts.Count;
            lock (Device.ExternalIntents) intentsSeen = Device.ExternalIntents.Count;
            lock (Device.Errors) errorsSeen = Device.Errors.Count;
        }

        public static void Idle() => Device.WaitIdle();

        // ---------- actions ----------

        /// <summary>Clicks the view with that id name (top dialog first, then the top activity).</summary>
        public void Tap(string id) => Act(() => View(id).PerformClick());

        /// <summary>Types into the field with that id name (an EditText, or the field inside a TextInputLayout); "-" = the top dialog's field without id.</summary>
        public void Type(string id, string text) => Act(() => Field(id).Text = text);

        /// <summary>Presses the keyboard's action key (Next, Done …) in the field with that id name.</summary>
        public void Enter(string id) => Act(() => { var field = Field(id); field.OnEditorAction(field.ImeOptions); });

        EditText Field(string id)
        {
            var view = id == "-" ? TopDialog()?.ContentView ?? throw new HostException("no dialog is open") : View(id);
            var field = view.SelfAndDescendants().OfType<EditText>().FirstOrDefault();
            return field ?? throw new HostException($"'{id}' is no text field ({view.GetType().Name})");
        }

        public void Check(string id, bool on) => Act(() => Get<CompoundButton>(id).Checked = on);

        /// <summary>Clicks row N (0-based) of the list with that id name.</summary>
        public void Row(string id, int position) => Act(() =>
        {
            var list = Get<ListView>(id);
            int count = list.Adapter?.Count ?? 0;
            if (position < 0 || position >= count)
                throw new HostException($"'{id}' has {count} rows, no row {position}");
            list.PerformItemClick(position);
        });

        /// <summary>Chooses an options menu item of the top activity ("home" = the toolbar's Up button).</summary>
        public void Menu(string id) => Act(() =>
        {
            var activity = TopActivity();
            IMenuItem item;
            if (id == "home")
                item = new AndroidStub.MenuItem(Android.Resource.Id.Home, "home");
            else
            {
                var shown = activity.OptionsMenu?.FindItem(ResourceId(id)) as AndroidStub.MenuItem;
                if (shown == null || !shown.IsVisible || !shown.IsEnabled)
                    throw new HostException($"no menu item '{id}' is shown in {activity.GetType().Name}");
                item = shown;
            }
            activity.OnOptionsItemSelected(item);
        });

        /// <summary>Chooses an item of the navigation drawer.</summary>
        public void Drawer(string id) => Act(() =>
        {
            var navigation = TopActivity().Window.DecorView.SelfAndDescendants().OfType<Google.Android.Material.Navigation.NavigationView>().FirstOrDefault()
                ?? throw new HostException("no navigation drawer on this screen");
            if (!navigation.PerformItemSelected(ResourceId(id)))
                throw new HostException($"no drawer item '{id}' is shown");
        });

        public void Back()
        {
            Device.Back();
            Idle();
        }

        /// <summary>Presses the button with that label in the top dialog.</summary>
        public void Answer(string label) => Act(() =>
        {
            var dialog = TopDialog() ?? throw new HostException("no dialog is open");
            var button = dialog.ButtonTexts.Where(b => string.Equals(b.Text, label, StringComparison.OrdinalIgnoreCase)).ToList();
            if (button.Count == 0)
                throw new HostException($"the dialog has no button '{label}' (buttons: {string.Join(", ", dialog.ButtonTexts.Select(b => b.Text))})");
            dialog.PerformButton(button[0].Which);
        });

        /// <summary>Starts an activity of the app by class name, with string (or true/false) extras.</summary>
        public void StartActivity(string name, IDictionary<string, string> extras = null)
        {
            var type = App.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new HostException($"no activity '{name}' in the app");
            var intent = new Intent(Device.Application, type);
            foreach (var extra in extras ?? new Dictionary<string, string>())
            {
                if (bool.TryParse(extra.Value, out bool flag))
                    intent.PutExtra(extra.Key, flag);
                else
                    intent.PutExtra(extra.Key, extra.Value);
            }
            Device.Start(type, intent);
            WaitPastLauncher(type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true ? type : null);
        }

        /// <summary>Loads a URL into the web view of the top activity, as the app would.</summary>
        public void Load(string url) => Act(() => WebView().LoadUrl(url));

        /// <summary>A navigation started by the page (a link), which the app's client may take over.</summary>
        public void Navigate(string url) => Act(() => WebView().Navigate(url));

        /// <summary>
        /// The page's file input is tapped and the user picks uri in the chooser that opens ("cancel" backs
        /// out). Returns what the page received.
        /// </summary>
        public string ChooseFile(string choice)
        {
            var callback = new ValueCallback();
            int before;
            lock (Device.ExternalIntents) before = Device.ExternalIntents.Count;
            if (!Device.Run(() => WebView().ShowFileChooser(callback)))
                throw new HostException("the page's file request was declined");
            Idle();
            Intent chooser;
            lock (Device.ExternalIntents) chooser = Device.ExternalIntents.Skip(before).LastOrDefault(i => i.Action == Intent.ActionChooser);
            if (chooser == null)
                throw new HostException("no chooser was started");
            bool cancel = choice == "cancel";
            Device.AnswerExternalIntent(chooser, cancel ? Result.Canceled : Result.Ok, cancel ? null : new Intent().SetData(Android.Net.Uri.Parse(choice)));
            Idle();
            lock (callback.Values)
                return "file: the page received " + string.Join(", ", callback.Values.Select(v =>
                    v is JavaArray a ? "[" + string.Join(", ", a.Items.Select(x => x?.ToString())) + "]" : v?.ToString() ?? "null"));
        }

        readonly List<string> results = new List<string>();

        /// <summary>
        /// Shows one of the app's own dialogs on the top screen as the app's code shows it (nothing in
        /// the app opens some of them): "confirm MESSAGE|OK|CANCEL", "password MESSAGE",
        /// "name VALUE|DESCRIPTION", "message TITLE|MESSAGE|OK|NO|CANCEL". The answer the app gets
        /// is printed as "result: ...".
        /// </summary>
        public void ShowDialog(string kind, string args)
        {
            var p = args.Split('|');
            // A part left out takes the app's default; an empty part stays empty.
            string P(int i, string missing = "") => i < p.Length ? p[i] : missing;
            void Report(string r) { lock (results) results.Add(r); }
            switch (kind)
            {
                case "confirm":
                    BraraNo.Droid.ConfirmDialog.Current.ShowAsync(P(0), P(1, "Ok"), P(2, "Abbrechen")).ContinueWith(t => Report("confirm " + t.Result));
                    break;
                case "password":
                    BraraNo.Droid.EnterPasswordView.Current.ShowAsync(args == "" ? "Bitte geben Sie Ihr Passwort ein" : args).ContinueWith(t => Report("password " + Quote(t.Result)));
                    break;
                case "name":
                    Device.Run(() =>
                    {
                        var dialog = BraraNo.Droid.EnterStringDialog.NewInstance(P(0), P(1));
                        dialog.OnAcceptValue += value => Report("name " + Quote(value));
                        dialog.Show(TopActivity().FragmentManager, "EnterStringDialog");
                    });
                    break;
                case "message":
                    Device.Run(() =>
                    {
                        var box = new CustomLibrary.MessageBox(TopActivity(), P(0), P(1), P(2, "OK"), P(3), P(4));
                        box.OnOkClicked += () => Report("message box OnOkClicked");
                        box.OnNoClicked += () => Report("message box OnNoClicked");
                        box.OnCancelClicked += () => Report("message box OnCancelClicked");
                        box.Show();
                    });
                    break;
                default:
                    throw new HostException($"no dialog '{kind}' (confirm, password, name, message)");
            }
            Wait(100);
        }

        public void Wait(int ms)
        {
            Thread.Sleep(ms);
            Idle();
        }

        /// <summary>Runs one text command; returns the screen after it (null for "quit").</summary>
        public string Do(string line)
        {
            line = line.Trim();
            if (line.Length == 0)
                return Screen();
            var parts = line.Split(' ', 2);
            var verb = parts[0].ToLowerInvariant();
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            string Arg(int i) => rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(i)
                ?? throw new HostException($"'{verb}' needs more arguments");
            string error = null, note = null;
            try
            {
                switch (verb)
                {
                    case "tap": Tap(Arg(0)); break;
                    case "type":
                        {
                            var p = rest.Split(' ', 2);
                            Type(p[0], p.Length > 1 ? p[1] : "");
                            break;
                        }
                    case "enter": Enter(Arg(0)); break;
                    case "check": Check(Arg(0), Arg(1).ToLowerInvariant() is "on" or "true" or "1"); break;
                    case "row": Row(Arg(0), int.Parse(Arg(1))); break;
                    case "menu": Menu(Arg(0)); break;
                    case "drawer": Drawer(Arg(0)); break;
                    case "back": Back(); break;
                    case "answer": Answer(rest); break;
                    case "start":
                        {
                            var p = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                            var extras = p.Skip(1).Select(kv => kv.Split('=', 2)).ToDictionary(kv => kv[0], kv => kv.Length > 1 ? kv[1] : "");
                            StartActivity(Arg(0), extras);
                            break;
                        }
                    case "load": Load(Arg(0)); break;
                    case "navigate": Navigate(Arg(0)); break;
                    case "file": note = ChooseFile(Arg(0)); break;
                    case "dialog":
                        {
                            var p = rest.Split(' ', 2);
                            ShowDialog(p[0].ToLowerInvariant(), p.Length > 1 ? p[1] : "");
                            break;
                        }
                    case "wait": Wait(int.Parse(Arg(0))); break;
                    case "screen": Idle(); break;
                    case "quit": return null;
                    default:
                        throw new HostException($"unknown action '{verb}' (tap, type, enter, check, row, menu, drawer, back, answer, start, load, navigate, file, dialog, wait, screen, quit)");
                }
            }
            catch (HostException ex)
            {
                error = ex.Message;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException)
            {
                error = ex.Message;
            }
            var screen = (note == null ? "" : note + Environment.NewLine) + Screen();
            return error == null ? screen : "! " + error + Environment.NewLine + screen;
        }

        // Runs a user action on the UI thread, then lets the app settle. An exception from the
        // app's handler is recorded like any other on the UI thread.
        static void Act(Action action)
        {
            try
            {
                Device.Run(action);
            }
            catch (Exception ex) when (!(ex is HostException))
            {
                lock (Device.Errors) Device.Errors.Add(ex);
            }
            Idle();
        }

        // ---------- finding views ----------

        static Activity TopActivity() => Device.Top ?? throw new HostException("no activity is shown");

        static Dialog TopDialog()
        {
            lock (Device.Dialogs) return Device.Dialogs.LastOrDefault(d => d.IsShowing);
        }

        static int ResourceId(string name)
        {
            int id = Device.ResourceId("id", name);
            if (id == 0)
                throw new HostException($"the app has no id '{name}'");
            return id;
        }

        // An open dialog is modal: only its content can be reached, else the top activity's window.
        static View View(string name)
        {
            int id = ResourceId(name);
            var dialog = TopDialog();
            if (dialog != null)
                return dialog.ContentView?.FindViewById(id) ?? throw new HostException($"no view '{name}' in the open dialog (answer it first)");
            return TopActivity().FindViewById(id) ?? throw new HostException($"no view '{name}' on this screen");
        }

        static T Get<T>(string name) where T : View =>
            View(name) as T ?? throw new HostException($"'{name}' is no {typeof(T).Name}");

        static WebView WebView() =>
            TopActivity().Window.DecorView.SelfAndDescendants().OfType<WebView>().FirstOrDefault() ?? throw new HostException("no web view on this screen");

        // ---------- the screen ----------

        /// <summary>What the screen shows now, plus toasts, external intents and UI-thread errors new since the last call.</summary>
        public string Screen() => Device.Run(() =>
        {
            var text = new StringBuilder();
            var activity = Device.Top;
            if (activity == null)
                text.AppendLine("== no activity");
            else
            {
                text.AppendLine($"== {activity.GetType().Name}: {Quote(activity.Title)}" + ((activity.Window.Attributes.Flags & WindowManagerFlags.Fullscreen) != 0 ? " (fullscreen)" : ""));
                // The plugins' idea of the foreground activity, when it is not the top one.
                var current = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
                if (current != activity)
                    text.AppendLine($"  (CrossCurrentActivity: {current?.GetType().Name ?? "-"})");
                // A platform action bar's custom view (SpeakToUsActivity) shows above the content.
                Describe(activity.ActionBar.CustomView, text, 1);
                Describe(activity.Window.DecorView, text, 1);
                // Scripts the app ran in its web view since the last screen.
                var web = activity.Window.DecorView.SelfAndDescendants().OfType<WebView>().FirstOrDefault();
                if (web != scriptsOf)
                    (scriptsOf, scriptsSeen) = (web, 0);
                foreach (var script in web?.EvaluatedJavascript.Skip(scriptsSeen) ?? Enumerable.Empty<string>())
                    text.AppendLine("  script: " + script.Trim());
                scriptsSeen = web?.EvaluatedJavascript.Count ?? 0;
                if (activity.OptionsMenu is AndroidStub.Menu menu && menu.Items.Any(i => i.IsVisible))
                    text.AppendLine("  menu:" + string.Concat(menu.Items.Where(i => i.IsVisible).Select(i => $" [{Device.ResourceName(i.ItemId)} {Quote(i.Title)}]")));
            }
            List<Dialog> dialogs;
            lock (Device.Dialogs) dialogs = Device.Dialogs.Where(d => d.IsShowing).ToList();
            foreach (var dialog in dialogs)
            {
                text.AppendLine($"-- dialog {Quote(dialog.TitleText)}" + (string.IsNullOrEmpty(dialog.MessageText) ? "" : $": {Quote(dialog.MessageText)}"));
                if (dialog.ContentView != null)
                    Describe(dialog.ContentView, text, 2);
                if (dialog.ButtonTexts.Count > 0)
                    text.AppendLine("   buttons: " + string.Join(" ", dialog.ButtonTexts.Select(b => $"[{b.Text}]")));
            }
            lock (Device.Shortcuts)
                if (Device.Shortcuts.Count > 0)
                    text.AppendLine("shortcuts: " + string.Join(", ", Device.Shortcuts.Select(s => $"{Quote(s.ShortLabel)} -> {s.Intent?.GetStringExtra("shortcutUrl")}")));
            lock (results)
            {
                foreach (var result in results)
                    text.AppendLine("result: " + result);
                results.Clear();
            }
            lock (Device.Toasts)
            {
                foreach (var toast in Device.Toasts.Skip(toastsSeen))
                    text.AppendLine($"toast: {toast}");
                toastsSeen = Device.Toasts.Count;
            }
            lock (Device.ExternalIntents)
            {
                foreach (var intent in Device.ExternalIntents.Skip(intentsSeen))
                    text.AppendLine($"intent: {intent.Action} {intent.Data}" + (intent.Type == null ? "" : $" ({intent.Type})"));
                intentsSeen = Device.ExternalIntents.Count;
            }
            lock (Device.Errors)
            {
                foreach (var error in Device.Errors.Skip(errorsSeen))
                    text.AppendLine($"error: {error.GetType().Name}: {error.Message}");
                errorsSeen = Device.Errors.Count;
            }
            return text.ToString();
        });

        static string Quote(string s) => s == null ? "-" : "\"" + s.Replace("\n", "\\n") + "\"";

        // One line per view that has an id or shows something; children of a hidden view are left out.
        static void Describe(View view, StringBuilder text, int depth)
        {
            if (view == null)
                return;
            var line = new StringBuilder();
            var idName = view.Id > 0 ? Device.ResourceName(view.Id) : null;
            switch (view)
            {
                case Google.Android.Material.TextField.TextInputLayout layout:
                    if (layout.Hint != null) line.Append($" hint={Quote(layout.Hint)}");
                    if (!string.IsNullOrEmpty(layout.Error)) line.Append($" error={Quote(layout.Error)}");
                    break;
                case AndroidX.AppCompat.Widget.Toolbar toolbar:
                    line.Append($" {Quote(toolbar.Title)}");
                    break;
                case WebView web:
                    line.Append($" url={Quote(web.Url)}");
                    break;
                case TextView tv:
                    if (!string.IsNullOrEmpty(tv.Text) || !(view is EditText) || idName == null) line.Append($" {Quote(tv.Text)}");
                    if (view is EditText && !string.IsNullOrEmpty(tv.Hint)) line.Append($" hint={Quote(tv.Hint)}");
                    if (view is CompoundButton cb) line.Append(cb.Checked ? " [on]" : " [off]");
                    break;
                case ListView list:
                    line.Append($" rows={list.Adapter?.Count ?? 0}");
                    break;
                case ImageView image when image.ImageResourceId != 0:
                    line.Append($" image={Device.ResourceName(image.ImageResourceId)}");
                    break;
                case AndroidX.DrawerLayout.Widget.DrawerLayout drawer when drawer.IsDrawerOpen(AndroidX.Core.View.GravityCompat.Start):
                    line.Append(" [open]");
                    break;
                case Google.Android.Material.Navigation.NavigationView navigation:
                    line.Append(" menu:" + string.Concat(((AndroidStub.Menu)navigation.Menu).Items.Where(i => i.IsVisible).Select(i => $" [{i.Title}{(i.IsEnabled ? "" : " disabled")}]")));
                    break;
            }
            if (view.BackgroundColor.ToArgb() != 0) line.Append($" background={view.BackgroundColor}");
            if (!view.Enabled) line.Append(" disabled");
            if (view.Visibility != ViewStates.Visible) line.Append(" " + view.Visibility.ToString().ToLowerInvariant());
            if (idName != null || line.Length > 0)
            {
                text.Append(' ', depth * 2).Append(idName ?? "-").Append(' ').Append(view.GetType().Name).Append(line).AppendLine();
                depth++;
            }
            if (view.Visibility != ViewStates.Visible)
                return;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    Describe(group.GetChildAt(i), text, depth);
        }
    }

    /// <summary>A user action the screen does not allow (unknown id, no dialog, …).</summary>
    public sealed class HostException : Exception
    {
        public HostException(string message) : base(message) { }
    }
}
