using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using BraraNo.Shared;
using BraraNo.Shared.BL;
using BraraNo.Shared.DAL;

namespace BraraNo.Droid
{
    /// <summary>
    /// Shows the smart-home configurations in the ListView of SmartHomeConfigurationsActivity, one
    /// row with the name per configuration.
    /// </summary>
    public class SmartHomeConfigurationAdapter : BaseAdapter
    {
        private readonly Context _context;
        private readonly List<SmartHomeConfiguration> _smartHomeConfigurations;

        public SmartHomeConfigurationAdapter(Context context, List<SmartHomeConfiguration> smartHomeConfigurations)
        {
            _context = context;
            _smartHomeConfigurations = smartHomeConfigurations;
        }

        public override int Count
        {
            get { return _smartHomeConfigurations.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// The configuration at the position, or null when there is none there.
        /// </summary>
        public SmartHomeConfiguration GetItemByIndex(int position)
        {
            if (position < 0 || position >= _smartHomeConfigurations.Count)
                return null;

            return _smartHomeConfigurations[position];
        }

        public IEnumerable<SmartHomeConfiguration> GetData()
        {
            return _smartHomeConfigurations;
        }

        /// <summary>
        /// returns a view to show a item in the ListView
        /// </summary>
        /// <param name="position">the requested element</param>
        public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(_context).Inflate(Resource.Layout.ListviewItem_SmartHomeConfiguration, parent, false);

            var nameLabel = view.FindViewById<TextView>(Resource.Id.labelSmartHomeConfigurationName);
            nameLabel.Typeface = CustomClass.GetInstance().EASYFontRegular;
            nameLabel.Text = _smartHomeConfigurations[position].Name;

            return view;
        }
    }
}
