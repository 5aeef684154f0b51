// Stand-in for the WPF toolkit's MessageBox: the static Show overloads the windows call, shown as WPF's own message box.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
	public static class MessageBox
	{
		public static MessageBoxResult Show(string messageText, string caption)
		{
			return System.Windows.MessageBox.Show(messageText, caption);
		}

		public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button)
		{
			return System.Windows.MessageBox.Show(messageText, caption, button);
		}

		public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
		{
			return System.Windows.MessageBox.Show(messageText, caption, button, icon);
		}
	}
}
