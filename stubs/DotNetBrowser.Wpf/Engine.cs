// Stand-in for the browser engine: EngineFactory.Create(EngineOptions) as MainWindow builds it, IEngine.CreateBrowser,
// Disposed and Dispose. It starts nothing and takes the licence key it is given without checking it.
using System;
using DotNetBrowser.Browser;

namespace DotNetBrowser.Engine
{
	public enum RenderingMode
	{
		HardwareAccelerated,
		OffScreen
	}

	public sealed class EngineOptions
	{
		public sealed class Builder
		{
			public RenderingMode RenderingMode { get; set; }
			public bool TouchMenuDisabled { get; set; }
			public string ChromiumDirectory { get; set; }
			public string UserDataDirectory { get; set; }
			public string LicenseKey { get; set; }

			public EngineOptions Build()
			{
				// Every value set on the builder is dropped, and the options come back empty;
				// DotNetBrowser's options keep them.
				return new EngineOptions();
			}
		}
	}

	public sealed class EngineDisposedEventArgs : EventArgs
	{
		public EngineDisposedEventArgs(long exitCode)
		{
			ExitCode = exitCode;
		}

		public long ExitCode { get; }
	}

	public interface IEngine : IDisposable
	{
		event EventHandler<EngineDisposedEventArgs> Disposed;
		IBrowser CreateBrowser();
	}

	public static class EngineFactory
	{
		public static IEngine Create(EngineOptions options)
		{
			// The options are ignored and no Chromium process starts, unlike DotNetBrowser's
			// factory.
			return new StandInEngine();
		}

		private sealed class StandInEngine : IEngine
		{
			private bool disposed;

			public event EventHandler<EngineDisposedEventArgs> Disposed;

			public IBrowser CreateBrowser()
			{
				return new StandInBrowser();
			}

			public void Dispose()
			{
				if (disposed)
					return;
				disposed = true;
				Disposed?.Invoke(this, new EngineDisposedEventArgs(0));
			}
		}
	}
}
