// Stand-in for the Android platform (Mono.Android): Android.Graphics and Android.Graphics.Drawables.
using System;
using System.IO;
using Android.Content;
using Android.Content.Res;

namespace Android.Graphics
{
    [Flags]
    public enum TypefaceStyle { Normal = 0, Bold = 1 }

    public struct Color
    {
        private readonly int _argb;

        public Color(int argb) { _argb = argb; }

        public static Color Rgb(int red, int green, int blue)
            => new Color(unchecked((int)0xFF000000) | ((red & 0xFF) << 16) | ((green & 0xFF) << 8) | (blue & 0xFF));

        public int ToArgb() => _argb;

        public override string ToString() => $"#{(uint)_argb:X8}";
    }

    public class Bitmap : Java.Lang.Object
    {
    }

    /// <summary>A font: a built-in one or one loaded from the app's assets (the file must exist).</summary>
    public class Typeface : Java.Lang.Object
    {
        private Typeface(string familyName, TypefaceStyle style)
        {
            FamilyName = familyName;
            Style = style;
        }

        /// <summary>Stand-in: the family or the asset path the font was made from.</summary>
        public string FamilyName { get; }
        public TypefaceStyle Style { get; }

        public static Typeface DefaultBold { get; } = new Typeface("sans-serif", TypefaceStyle.Bold);

        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            if (mgr == null) throw new ArgumentNullException(nameof(mgr));
            var file = System.IO.Path.Combine(AndroidStub.Device.AssetsDir, path);
            // The font file is only checked for existence and never read; a missing asset throws
            // FileNotFoundException here, where Android throws a RuntimeException with the same
            // message.
            if (!File.Exists(file)) throw new FileNotFoundException("Font asset not found " + path, file);
            return new Typeface(path, TypefaceStyle.Normal);
        }

        public override string ToString() => FamilyName;
    }

    public class Paint : Java.Lang.Object
    {
        public Typeface Typeface { get; set; }
        public bool FakeBoldText { get; set; }

        public Typeface SetTypeface(Typeface typeface)
        {
            Typeface = typeface;
            return typeface;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Icon : Java.Lang.Object
    {
        private Icon(Context context, int resId)
        {
            Context = context;
            ResId = resId;
        }

        public Context Context { get; }
        public int ResId { get; }

        public static Icon CreateWithResource(Context context, int resId) => new Icon(context, resId);
    }
}
