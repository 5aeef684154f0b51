// Stand-in for a browser frame: LoadHtml keeps the page (Html) and ExecuteJavaScript<IJsObject> gives the frame's
// window object, whose Properties can be set and read. No script is run.
using System.Threading.Tasks;
using DotNetBrowser.Js;

namespace DotNetBrowser.Frames
{
	public interface IFrame
	{
		string Html { get; }
		Task LoadHtml(string html);
		Task<T> ExecuteJavaScript<T>(string javaScript, bool userGesture = false);
	}

	internal sealed class StandInFrame : IFrame
	{
		private readonly StandInJsObject window = new StandInJsObject();

		public string Html { get; private set; }

		public Task LoadHtml(string html)
		{
			Html = html;
			return Task.CompletedTask;
		}

		public Task<T> ExecuteJavaScript<T>(string javaScript, bool userGesture = false)
		{
			return Task.FromResult(window is T result ? result : default(T));
		}
	}
}
