// Stand-in for the browser object the exam windows drive: Settings, MainFrame, the inject-JS and navigation
// handlers, Zoom, IsDisposed and Dispose. It renders and runs nothing; the frame only keeps the HTML it is given.
using System;
using DotNetBrowser.Browser.Handlers;
using DotNetBrowser.Frames;
using DotNetBrowser.Handlers;
using DotNetBrowser.Navigation;
using DotNetBrowser.Zoom;

namespace DotNetBrowser.Browser
{
	public interface IBrowserSettings
	{
		string DefaultEncoding { get; set; }
	}

	public interface IBrowser : IDisposable
	{
		IBrowserSettings Settings { get; }
		// The code only ever sets this to null (no context menu).
		object ShowContextMenuHandler { get; set; }
		IFrame MainFrame { get; }
		IHandler<InjectJsParameters> InjectJsHandler { get; set; }
		INavigation Navigation { get; }
		IZoom Zoom { get; }
		bool IsDisposed { get; }
	}

	internal sealed class StandInBrowser : IBrowser, IBrowserSettings
	{
		private readonly StandInFrame mainFrame = new StandInFrame();
		private readonly StandInNavigation navigation = new StandInNavigation();
		private readonly StandInZoom zoom = new StandInZoom();

		public IBrowserSettings Settings => this;
		public string DefaultEncoding { get; set; }
		public object ShowContextMenuHandler { get; set; }
		public IFrame MainFrame => mainFrame;
		public IHandler<InjectJsParameters> InjectJsHandler { get; set; }
		public INavigation Navigation => navigation;
		public IZoom Zoom => zoom;
		public bool IsDisposed { get; private set; }

		public void Dispose()
		{
			IsDisposed = true;
		}
	}
}

namespace DotNetBrowser.Browser.Handlers
{
	public class FrameParameters
	{
		public FrameParameters(IFrame frame)
		{
			Frame = frame;
		}

		public IFrame Frame { get; }
	}

	public sealed class InjectJsParameters : FrameParameters
	{
		public InjectJsParameters(IFrame frame) : base(frame)
		{
		}
	}
}
