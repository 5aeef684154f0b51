// Stand-in for the browser's navigation part: the StartNavigationHandler the exam windows set, its parameters (Url)
// and its answers (Start, Ignore).
using DotNetBrowser.Handlers;
using DotNetBrowser.Navigation.Handlers;

namespace DotNetBrowser.Navigation
{
	public interface INavigation
	{
		IHandler<StartNavigationParameters, StartNavigationResponse> StartNavigationHandler { get; set; }
	}

	internal sealed class StandInNavigation : INavigation
	{
		public IHandler<StartNavigationParameters, StartNavigationResponse> StartNavigationHandler { get; set; }
	}
}

namespace DotNetBrowser.Navigation.Handlers
{
	public sealed class StartNavigationParameters
	{
		public StartNavigationParameters(string url)
		{
			Url = url;
		}

		public string Url { get; }
	}

	public sealed class StartNavigationResponse
	{
		private StartNavigationResponse()
		{
		}

		public static StartNavigationResponse Start()
		{
			return new StartNavigationResponse();
		}

		public static StartNavigationResponse Ignore()
		{
			return new StartNavigationResponse();
		}
	}
}
