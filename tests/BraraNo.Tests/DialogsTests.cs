/*
 * Drives the application class, the contact page and the app's dialogs through AppHost, with each
 * test starting at ChooseUsageActivity. Shown finds the last recorded dialog that is still
 * showing, and DialogField takes the last child of its content layout as the input field. Dialogs
 * are shown on the UI loop through Device.Run and answered through the host. Results arrive
 * asynchronously, so most checks wait with Until or Task.Wait. The checks cover results, button
 * texts, prefilled and restored values, and fonts.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Widget;
using AndroidStub;
using BraraNo.Droid;
using BraraNo.Host;
using Plugin.CurrentActivity;
using Xunit;
using static BraraNo.Tests.TestSupport;

namespace BraraNo.Tests
{
    /// <summary>The application class, the contact page and the app's dialogs, through the host.</summary>
    public class DialogsTests : IDisposable
    {
        readonly string _dir = TempDir("Dialogs");
        readonly AppHost _host = new AppHost();

        public DialogsTests()
        {
            UseDataFolder(_dir);
            // No server is needed; the unused addresses point at a closed loopback port.
            _host.Start(_dir, "http://127.0.0.1:9", "http://127.0.0.1:9");
            Until(() => Device.Top is ChooseUsageActivity);
        }

        /// <summary>
        /// Only the device stub is reset, because this class runs no server.
        /// </summary>
        public void Dispose() => Device.Reset();

        static Android.App.Dialog Shown() => Device.Dialogs.LastOrDefault(d => d.IsShowing);

        /// <summary>
        /// Expects the content view to be a LinearLayout whose last child is the input field.
        /// </summary>
        static EditText DialogField() => (EditText)((LinearLayout)Shown().ContentView).GetChildAt(((LinearLayout)Shown().ContentView).ChildCount - 1);

        [Fact]
        public void Application_keeps_CrossCurrentActivity_on_the_top_activity_until_terminated()
        {
            Assert.Same(Device.Top, CrossCurrentActivity.Current.Activity);
            _host.Tap("btnUseSmartHome");
            Until(() => Shown() != null);
            Assert.IsType<SmartHomeConfigurationsActivity>(CrossCurrentActivity.Current.Activity);
            // The dialog that opens on SmartHomeConfigurationsActivity is cancelled first, so that
            // Back leaves that screen.
            _host.Answer("Abbrechen");
            _host.Back();
            Assert.IsType<ChooseUsageActivity>(CrossCurrentActivity.Current.Activity);

            // After OnTerminate, a newly started activity no longer updates CrossCurrentActivity,
            // which stays on ChooseUsageActivity.
            Device.Run(() => _host.Application.OnTerminate());
            _host.StartActivity("SpeakToUsActivity");
            Assert.IsType<ChooseUsageActivity>(CrossCurrentActivity.Current.Activity);
        }

        [Fact]
        public void Contact_page_shows_its_bar_and_fonts_opens_the_web_site_and_closes()
        {
            _host.StartActivity("SpeakToUsActivity");
            var screen = _host.Screen();
            // Screen is the host's text dump, and the custom action bar title appears in it.
            Assert.Contains("EasyActionBarTitle TextView", screen);
            var page = Assert.IsType<SpeakToUsActivity>(Device.Top);
            Assert.Equal(Android.App.ActionBarDisplayOptions.ShowCustom, page.ActionBar.DisplayOptions);
            Assert.Equal("Oswald-Bold.ttf", page.FindViewById<TextView>(BraraNo.Droid.Resource.Id.lblInfoHead).Typeface.FamilyName);
            Assert.Equal("Oswald-Regular.ttf", page.FindViewById<TextView>(BraraNo.Droid.Resource.Id.lblCopyright).Typeface.FamilyName);

            _host.Tap("imgEasyIcon");
            // Tapping the icon sends exactly one external view intent.
            var intent = Assert.Single(Device.ExternalIntents);
            Assert.Equal((Android.Content.Intent.ActionView, "http://www.vendor.example/"), (intent.Action, intent.Data.ToString()));
            _host.Tap("btnBack");
            Assert.IsType<ChooseUsageActivity>(Device.Top);

            _host.StartActivity("SpeakToUsActivity");
            // The home menu item closes the page just as the back button does.
            _host.Menu("home");
            Assert.IsType<ChooseUsageActivity>(Device.Top);
        }

        [Fact]
        public void Confirm_dialog_gives_true_for_OK_and_false_for_cancel()
        {
            var ok = ConfirmDialog.Current.ShowAsync("Wirklich fortfahren?");
            Until(() => Shown()?.MessageText == "Wirklich fortfahren?");
            // The dialog is built on the top activity.
            Assert.Same(Device.Top, Shown().Context);
            _host.Answer("Ok");
            Assert.True(ok.Wait(5000) && ok.Result);

            var cancel = ConfirmDialog.Current.ShowAsync("Löschen?", "Ja", "Nein");
            Until(() => Shown() != null);
            _host.Answer("Nein");
            Assert.True(cancel.Wait(5000) && !cancel.Result);

            var backed = ConfirmDialog.Current.ShowAsync("Zurück?");
            Until(() => Shown() != null);
            // Back dismisses the dialog and counts as cancel, giving false.
            _host.Back();
            Assert.True(backed.Wait(5000) && !backed.Result);

            // A second dialog over the first: each answers its own caller.
            var first = ConfirmDialog.Current.ShowAsync("Erster?");
            Until(() => Shown()?.MessageText == "Erster?");
            var second = ConfirmDialog.Current.ShowAsync("Zweiter?");
            Until(() => Shown()?.MessageText == "Zweiter?");
            // Answer acts on the topmost dialog: Abbrechen goes to the second dialog, then Ok to
            // the first.
            _host.Answer("Abbrechen");
            _host.Answer("Ok");
            Assert.True(Task.WhenAll(first, second).Wait(5000));
            Assert.Equal((true, false), (first.Result, second.Result));

            // A cancel text of a single space leaves only the Ok button.
            ConfirmDialog.Current.ShowAsync("Nur bestätigen", "Ok", " ");
            Until(() => Shown() != null);
            Assert.Equal(new[] { "Ok" }, Shown().ButtonTexts.Select(b => b.Text));
        }

        [Fact]
        public void Password_dialog_needs_four_characters_and_cancel_gives_an_empty_string()
        {
            var entered = EnterPasswordView.Current.ShowAsync("Passwort der Zentrale");
            Until(() => Shown() != null);
            Device.Run(() => Shown().OwnerFragment.OnStart()); // the app comes back from the background
            Assert.Contains("- TextView \"Passwort der Zentrale\"", _host.Screen());
            // A three-character password is refused with a toast and the dialog stays open. Four
            // characters are accepted and close it.
            _host.Type("-", "abc");
            _host.Answer("OK");
            Assert.Equal("Bitte ein gültiges Passwort eingeben", Device.Toasts.Last());
            Assert.NotNull(Shown());
            _host.Type("-", "abcd");
            _host.Answer("OK");
            Assert.True(entered.Wait(5000));
            Assert.Equal("abcd", entered.Result);
            Assert.Null(Shown());
            // No errors were recorded on the device during the exchange.
            Assert.Empty(Device.Errors);

            var cancelled = EnterPasswordView.Current.ShowAsync();
            Until(() => Shown() != null);
            _host.Answer("Abbrechen");
            Assert.True(cancelled.Wait(5000));
            // Cancel completes with an empty string, not null.
            Assert.Equal("", cancelled.Result);
            Assert.Null(Shown());
        }

        [Fact]
        public void Name_dialog_prefills_and_accepts_the_trimmed_name()
        {
            string accepted = null;
            EnterStringDialog dialog = null;
            Device.Run(() =>
            {
                dialog = EnterStringDialog.NewInstance("Wohnzimmer", "Vergeben Sie einen Namen");
                // The handler appends with +=, so the equality check below also shows that the
                // event fired only once.
                dialog.OnAcceptValue += value => accepted += value;
                dialog.Show(Device.Top.FragmentManager, "EnterStringDialog");
            });
            AppHost.Idle();
            Device.Run(() => dialog.OnStart()); // the app comes back from the background
            Assert.Contains("- TextView \"Vergeben Sie einen Namen\"", _host.Screen());
            Assert.Equal("Wohnzimmer", DialogField().Text);
            // The typed name has spaces on both sides, and the accepted value is trimmed.
            _host.Type("-", "  Küche ");
            _host.Answer("OK");
            Assert.Equal("Küche", accepted);
            Assert.Null(Shown());

            // Recreated by the system (default constructor, the saved Arguments), it shows the same texts.
            Device.Run(() =>
            {
                var restored = (EnterStringDialog)Activator.CreateInstance(typeof(EnterStringDialog));
                restored.Arguments = dialog.Arguments;
                restored.Show(Device.Top.FragmentManager, "EnterStringDialog");
            });
            AppHost.Idle();
            Assert.Contains("- TextView \"Vergeben Sie einen Namen\"", _host.Screen());
            Assert.Equal("Wohnzimmer", DialogField().Text);
            _host.Answer("Abbrechen");

            // A newly created dialog with no OnAcceptValue handler can be cancelled and closes.
            Device.Run(() => EnterStringDialog.NewInstance("Flur", "Name").Show(Device.Top.FragmentManager, "EnterStringDialog"));
            AppHost.Idle();
            _host.Answer("Abbrechen");
            Assert.Null(Shown());
        }

        [Fact]
        public void Message_box_leaves_out_empty_buttons_raises_their_events_and_Show_replaces_texts()
        {
            string clicked = null;
            Device.Run(() =>
            {
                // The empty middle button text drops that button, leaving OK and Später. Später
                // raises OnCancelClicked.
                var box = new CustomLibrary.MessageBox(Device.Top, "Hinweis", "Die Verbindung ist getrennt.", "OK", "", "Später");
                box.OnOkClicked += () => clicked = "ok";
                box.OnCancelClicked += () => clicked = "cancel";
                // Show with a title replaces the constructor's title Hinweis with Achtung.
                box.Show("Achtung");
            });
            AppHost.Idle();
            // Carriage returns are removed so the comparison holds with either line ending.
            Assert.Contains("-- dialog \"Achtung\": \"Die Verbindung ist getrennt.\"\n   buttons: [OK] [Später]", _host.Screen().Replace("\r", ""));
            _host.Answer("Später");
            Assert.Equal("cancel", clicked);
            Assert.Null(Shown());
        }

        [Fact]
        public void Menu_fonts_put_the_EASY_font_on_every_item_and_sub_item()
        {
            _host.Tap("btnUseSmartHome");
            Until(() => Device.Top.OptionsMenu != null);
            // A stub menu with one item and one sub-item checks that ApplyFontToMenu also reaches
            // sub-menus.
            var menu = new AndroidStub.Menu();
            menu.Add(1, "Ansicht").SubMenuItems = new AndroidStub.Menu();
            menu.Items[0].SubMenuItems.Add(2, "Liste");
            Device.Run(() => CustomTypefaceSpan.ApplyFontToMenu(menu));

            // The first item of the app's own options menu is checked alongside the hand-built
            // ones.
            foreach (var item in new[] { (AndroidStub.MenuItem)Device.Top.OptionsMenu.GetItem(0), menu.Items[0], menu.Items[0].SubMenuItems.Items[0] })
            {
                var title = Assert.IsType<Android.Text.SpannableString>(item.TitleFormatted);
                var span = Assert.IsType<CustomTypefaceSpan>(Assert.Single(title.Spans).What);
                var paint = new Android.Text.TextPaint();
                span.UpdateDrawState(paint);
                Assert.Equal("EASY-Regular.ttf", paint.Typeface.FamilyName);
                // The single span covers the whole title, from 0 to its length.
                Assert.Equal((0, item.Title.Length), (Assert.Single(title.Spans).Start, Assert.Single(title.Spans).End));
            }
        }
    }
}
