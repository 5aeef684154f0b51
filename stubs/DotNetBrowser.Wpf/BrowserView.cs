// Stand-in for the WPF view that shows a browser (wpf:BrowserView in ExamWindowAnswers.xaml): InitializeFrom(IBrowser)
// only remembers the browser; the view draws nothing.
using System.Windows.Controls;
using DotNetBrowser.Browser;

namespace DotNetBrowser.Wpf
{
	public class BrowserView : ContentControl
	{
		private IBrowser browser;

		public void InitializeFrom(IBrowser browser)
		{
			this.browser = browser;
		}
	}
}
