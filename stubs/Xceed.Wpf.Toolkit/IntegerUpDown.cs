// Stand-in for the WPF toolkit's IntegerUpDown (xctk:IntegerUpDown in SessionStartWindow.xaml): a text box holding a
// whole number, with Value, Minimum, Maximum, Text and a ValueChanged event raised on every change of Value.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
	public class IntegerUpDown : TextBox
	{
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
			nameof(Value), typeof(int?), typeof(IntegerUpDown),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

		public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
			nameof(Minimum), typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MinValue));

		public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
			nameof(Maximum), typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MaxValue));

		public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
			nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(IntegerUpDown));

		private bool syncing;

		public int? Value
		{
			get { return (int?)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public int Minimum
		{
			get { return (int)GetValue(MinimumProperty); }
			set { SetValue(MinimumProperty, value); }
		}

		public int Maximum
		{
			get { return (int)GetValue(MaximumProperty); }
			set { SetValue(MaximumProperty, value); }
		}

		public event RoutedPropertyChangedEventHandler<object> ValueChanged
		{
			add { AddHandler(ValueChangedEvent, value); }
			remove { RemoveHandler(ValueChangedEvent, value); }
		}

		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IntegerUpDown box = (IntegerUpDown)d;
			box.ShowValue();
			box.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
		}

		// Puts Value into Text unless Text already reads as that value (so typing is not overwritten).
		private void ShowValue()
		{
			int parsed;
			bool same = Value == null ? string.IsNullOrWhiteSpace(Text) : int.TryParse(Text, out parsed) && parsed == Value;
			if (same)
				return;
			syncing = true;
			Text = Value == null ? "" : Value.ToString();
			syncing = false;
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			if (syncing)
				return;
			int parsed;
			if (string.IsNullOrWhiteSpace(Text))
				Value = null;
			else if (int.TryParse(Text, out parsed) && parsed >= Minimum && parsed <= Maximum)
				Value = parsed;
		}

		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
			// Text that is not a number in range goes back to the current value.
			ShowValue();
		}
	}
}
