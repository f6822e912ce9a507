// Stand-in for the Android platform: Android.Util.
namespace Android.Util
{
    public enum ComplexUnitType
    {
        Dip = 1,
    }
}
