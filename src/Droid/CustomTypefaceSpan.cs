/*
 * Provides a text span that draws and measures its text in a given Typeface, plus helpers that
 * wrap menu titles in such a span using the app's regular custom font. When the span swaps a
 * paint's typeface, it keeps any bold the old face had and the new one lacks by turning on fake
 * bold.
 */
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using BraraNo.Shared;

namespace BraraNo.Droid
{
	public class CustomTypefaceSpan : TypefaceSpan
	{
		private Typeface newType;

		public CustomTypefaceSpan(string family, Typeface type) : base(family)
		{
			newType = type;
		}

		public override void UpdateDrawState(TextPaint ds)
		{
			applyCustomTypeFace(ds, newType);
		}

		public override void UpdateMeasureState(TextPaint paint)
		{
			applyCustomTypeFace(paint, newType);
		}

        private static void applyCustomTypeFace(Paint paint, Typeface tf)
		{
			var oldStyle = paint.Typeface?.Style ?? 0;
			// Example: old style Bold, new face Normal gives fake = Bold & ~Normal = Bold, so bold
			// is faked; a Bold new face gives 0. Only the bold bit is checked.
			var fake = oldStyle & ~tf.Style;
			if ((fake & Typeface.DefaultBold.Style) != 0)
			{
				paint.FakeBoldText = true;
			}
			paint.SetTypeface(tf);
		}


		public static void ApplyFontToMenu(IMenu menu)
		{
			if (menu == null) return;

           
			// This goes one level deep: each item and the items of its submenu get the font, but
			// menus nested further do not.
			for (int i = 0; i < menu.Size(); i++)
			{
				var mi = menu.GetItem(i);
				if (mi == null) continue;
				var subMenu = mi.SubMenu;
				if (subMenu != null && subMenu.Size() > 0)
				{
					for (int j = 0; j < subMenu.Size(); j++)
					{
						var subMenuItem = subMenu.GetItem(j);
						ApplyFontToMenuItem(subMenuItem);
					}
				}

				ApplyFontToMenuItem(mi);
			}
		}

		public static void ApplyFontToMenuItem(IMenuItem mi)
		{
            if (mi == null) return;
	        
			var customFont = CustomClass.GetInstance().EASYFontRegular;

            var spannableString = new Android.Text.SpannableString(mi.TitleFormatted);
			// The span covers the whole title, and InclusiveInclusive lets text added at either
			// end take the font as well.
			spannableString.SetSpan(new CustomTypefaceSpan("", customFont), 0, spannableString.Length(), SpanTypes.InclusiveInclusive);
            mi.SetTitle(spannableString);
		}
	}
}
