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
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

		public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
			nameof(Minimum), typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MinValue, OnRangeChanged));

		public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
			nameof(Maximum), typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MaxValue, OnRangeChanged));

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

		private static object CoerceValue(DependencyObject d, object baseValue)
		{
			IntegerUpDown box = (IntegerUpDown)d;
			int? v = (int?)baseValue;
			if (v == null)
				return null;
			if (v < box.Minimum)
				return box.Minimum;
			if (v > box.Maximum)
				return box.Maximum;
			return v;
		}

		private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			d.CoerceValue(ValueProperty);
		}

		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IntegerUpDown box = (IntegerUpDown)d;
			if (!box.syncing)
			{
				box.syncing = true;
				box.Text = e.NewValue == null ? "" : e.NewValue.ToString();
				box.syncing = false;
			}
			box.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			if (syncing)
				return;
			int parsed;
			if (string.IsNullOrWhiteSpace(Text))
			{
				syncing = true;
				Value = null;
				syncing = false;
			}
			else if (int.TryParse(Text.Trim(), out parsed) && parsed >= Minimum && parsed <= Maximum)
			{
				syncing = true;
				Value = parsed;
				syncing = false;
			}
		}

		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
			// Text that is not a number in range goes back to the current value.
			syncing = true;
			Text = Value == null ? "" : Value.ToString();
			syncing = false;
		}
	}
}
