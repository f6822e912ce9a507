// Stand-in for the Clans.Fab package (FloatingActionButton, not served here): a floating button
// view, inflated from the layout tag com.github.clans.fab.FloatingActionButton.
using Android.Content;
using Android.Widget;

namespace Clans.Fab
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }

        // Colour resource ids of the normal and pressed button (nothing is drawn here).
        int colorNormalResId, colorPressedResId;

        public void SetColorNormalResId(int colorResId) => colorNormalResId = colorResId;
        public void SetColorPressedResId(int colorResId) => colorPressedResId = colorResId;
    }
}
