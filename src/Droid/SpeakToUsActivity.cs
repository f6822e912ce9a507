/*
 * Contact screen that replaces the action bar with a custom layout containing a title and back
 * button, and sets fonts on its texts. Tapping the icon image opens a fixed website through the
 * system's view handler. It derives from the framework Activity, so it configures ActionBar rather
 * than a support action bar.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using BraraNo.Shared;


namespace BraraNo.Droid
{
    [Activity(Label = "Sprechen Sie uns an")]
    public class SpeakToUsActivity : Activity
    {
        LinearLayout actionBarLayout;
        TextView actionBarTitle;
        ImageView btnBack;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SpeakToUsActivity);

            ImageView imgWebApp = FindViewById<ImageView>(Resource.Id.imgEasyIcon);

            //set click on the img
            imgWebApp.Click += (sender, e) =>
            {
                var uri = Android.Net.Uri.Parse("http://www.vendor.example/");
                // ActionView with an http Uri lets the system choose a browser. The fade applies
                // to leaving this screen.
                var intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);
                OverridePendingTransition(Resource.Animation.fadeinfast, Resource.Animation.fadeoutfast);
            };

            //set custom action bar, include with back button, layout_go_back_to_settings
            loadControls();

            // The custom view fills the bar in both directions and is left-aligned.
            ActionBar.LayoutParams actionBarParams = new ActionBar.LayoutParams(ViewGroup.LayoutParams.MatchParent,ViewGroup.LayoutParams.MatchParent, GravityFlags.Left);
            // Home and up are turned off and only the custom view is displayed, so the back icon
            // inside the custom layout is how the user leaves.
            ActionBar.SetHomeButtonEnabled(false);
            ActionBar.SetDisplayHomeAsUpEnabled(false);
            ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
            ActionBar.DisplayOptions = ActionBarDisplayOptions.ShowCustom;
            ActionBar.SetCustomView(actionBarLayout, actionBarParams);

            //set font for title
            setFont();
        }

        void loadControls()
        {
            // The layout is inflated with no parent, so its size comes from the layout params
            // passed to SetCustomView in OnCreate.
            actionBarLayout = (LinearLayout)LayoutInflater.Inflate(Resource.Layout.custom_action_bar_title_with_icon, null);
            actionBarTitle = actionBarTitle ?? (TextView)actionBarLayout.FindViewById(Resource.Id.EasyActionBarTitle);
            actionBarTitle.Typeface = CustomClass.GetInstance().EASYFontRegular;
            btnBack = btnBack ?? (ImageView)actionBarLayout.FindViewById(Resource.Id.btnBack);
            // Back closes this activity with the faster fade.
            btnBack.Click += (sender, e) =>
            {
                Finish();
                OverridePendingTransition(Resource.Animation.fadeinfaster, Resource.Animation.fadeoutfaster);
            };
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The home item finishes the same way as the custom back button; any other item
                // goes to the base class.
                case Android.Resource.Id.Home:
                    //navigate back to the activity that called this
                    Finish();
                    OverridePendingTransition(Resource.Animation.fadeinfaster, Resource.Animation.fadeoutfaster);
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        void setFont()
        {
            //set a font to the titles and texts in the layout

            //assets
            Typeface oswaldBold = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "Oswald-Bold.ttf");
            Typeface oswaldRegular = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "Oswald-Regular.ttf");


            //set
            TextView lblInfoHead = FindViewById<TextView>(Resource.Id.lblInfoHead);


            TextView txtDescInfo1 = FindViewById<TextView>(Resource.Id.lblInfo1);
            TextView txtDescInfo2 = FindViewById<TextView>(Resource.Id.lblInfo2);
            TextView txtDescInfo3 = FindViewById<TextView>(Resource.Id.lblInfo3);
            TextView txtDescInfo4 = FindViewById<TextView>(Resource.Id.lblInfo4);

            TextView txtLblCopyright = FindViewById<TextView>(Resource.Id.lblCopyright);

            //typefaces
            lblInfoHead.Typeface = oswaldBold;

            txtDescInfo1.Typeface = oswaldRegular;
            txtDescInfo2.Typeface = oswaldRegular;
            txtDescInfo3.Typeface = oswaldRegular;
            txtDescInfo4.Typeface = oswaldRegular;

            txtLblCopyright.Typeface = oswaldRegular;
        }
    
    }
}
