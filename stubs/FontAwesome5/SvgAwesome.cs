// Stand-in for the FontAwesome5 icon package: the icon values the exam window names and an SvgAwesome control
// (Icon, Foreground) that shows one plain Unicode glyph per icon.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.fontawesome.com/icons/", "FontAwesome5")]

namespace FontAwesome5
{
	/// <summary>
	/// Only the icons the exam window names are listed here, while the real FontAwesome5 enum lists
	/// the package's whole icon set.
	/// </summary>
	public enum EFontAwesomeIcon
	{
		None,
		Solid_PlayCircle,
		Solid_PauseCircle,
		Solid_Star,
		Regular_StarHalf,
		Solid_Clock
	}

	public class SvgAwesome : TextBlock
	{
		public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
			nameof(Icon), typeof(EFontAwesomeIcon), typeof(SvgAwesome), new PropertyMetadata(EFontAwesomeIcon.None, OnIconChanged));

		public SvgAwesome()
		{
			TextAlignment = TextAlignment.Center;
			VerticalAlignment = VerticalAlignment.Center;
		}

		public EFontAwesomeIcon Icon
		{
			get { return (EFontAwesomeIcon)GetValue(IconProperty); }
			set { SetValue(IconProperty, value); }
		}

		private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SvgAwesome)d).Text = Glyph((EFontAwesomeIcon)e.NewValue);
		}

		private static string Glyph(EFontAwesomeIcon icon)
		{
			switch (icon)
			{
				case EFontAwesomeIcon.Solid_PlayCircle: return "\u25B6";
				case EFontAwesomeIcon.Solid_PauseCircle: return "\u275A\u275A";
				case EFontAwesomeIcon.Solid_Star: return "\u2605";
				case EFontAwesomeIcon.Regular_StarHalf: return "\u2606";
				case EFontAwesomeIcon.Solid_Clock: return "\u23F0";
				default: return "";
			}
		}
	}
}
