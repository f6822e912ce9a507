// Stand-in for the Android platform: the framework resource ids (android.R).
namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Home = 16908332;
        }
    }
}
