// Stand-in for the Android platform (Mono.Android): Android.Text, Android.Text.Method, Android.Text.Style.
using System;
using System.Collections.Generic;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        ClassNumber = 2,
        TextVariationPassword = 128,
    }

    public enum SpanTypes
    {
        InclusiveInclusive = 18,
    }

    public class TextPaint : Android.Graphics.Paint
    {
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    /// <summary>Text with markup spans (the stand-in keeps the spans; nothing is drawn).</summary>
    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        private readonly string _text;

        public SpannableString(string source)
        {
            _text = source ?? "";
        }

        public SpannableString(Java.Lang.ICharSequence source) : this(source?.ToString())
        {
            if (source is SpannableString other) Spans.AddRange(other.Spans);
        }

        /// <summary>Stand-in record: (what, start, end, flags) of every span.</summary>
        public List<(Java.Lang.Object What, int Start, int End, SpanTypes Flags)> Spans { get; } = new();

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > _text.Length || start > end)
                throw new IndexOutOfRangeException($"setSpan ({start} ... {end}) ends beyond length {_text.Length}");
            Spans.Add((what, start, end, flags));
        }

        public int Length() => _text.Length;

        public override string ToString() => _text;
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    /// <summary>Makes the links of a TextView's text tappable.</summary>
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
    }
}

namespace Android.Text.Style
{
    /// <summary>A span drawing its text in a font family. Subclasses change the paint in the two updates.</summary>
    public class TypefaceSpan : Java.Lang.Object
    {
        public TypefaceSpan(string family)
        {
            Family = family;
        }

        public string Family { get; }

        public virtual void UpdateDrawState(TextPaint ds) { }

        public virtual void UpdateMeasureState(TextPaint paint) { }
    }
}
