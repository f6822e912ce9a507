// Stand-in for the Android platform (Mono.Android): Android.Views.InputMethods.
using System;

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Unspecified = 0,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
    }

    [Flags]
    public enum HideSoftInputFlags { None = 0 }

    /// <summary>The soft keyboard service (Context.InputMethodService). The stand-in has no keyboard.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>False when the token is null (view not attached to a window), as on Android.</summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
            => windowToken != null;
    }
}
