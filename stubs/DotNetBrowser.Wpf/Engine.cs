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
		private EngineOptions(Builder builder)
		{
			RenderingMode = builder.RenderingMode;
			TouchMenuDisabled = builder.TouchMenuDisabled;
			ChromiumDirectory = builder.ChromiumDirectory;
			UserDataDirectory = builder.UserDataDirectory;
			LicenseKey = builder.LicenseKey;
		}

		public RenderingMode RenderingMode { get; }
		public bool TouchMenuDisabled { get; }
		public string ChromiumDirectory { get; }
		public string UserDataDirectory { get; }
		public string LicenseKey { get; }

		public sealed class Builder
		{
			public RenderingMode RenderingMode { get; set; }
			public bool TouchMenuDisabled { get; set; }
			public string ChromiumDirectory { get; set; }
			public string UserDataDirectory { get; set; }
			public string LicenseKey { get; set; }

			public EngineOptions Build()
			{
				return new EngineOptions(this);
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
		EngineOptions Options { get; }
		bool IsDisposed { get; }
		event EventHandler<EngineDisposedEventArgs> Disposed;
		IBrowser CreateBrowser();
	}

	public static class EngineFactory
	{
		public static IEngine Create(EngineOptions options)
		{
			return new StandInEngine(options);
		}

		private sealed class StandInEngine : IEngine
		{
			public StandInEngine(EngineOptions options)
			{
				Options = options;
			}

			public EngineOptions Options { get; }
			public bool IsDisposed { get; private set; }
			public event EventHandler<EngineDisposedEventArgs> Disposed;

			public IBrowser CreateBrowser()
			{
				if (IsDisposed)
					throw new ObjectDisposedException(nameof(IEngine));
				return new StandInBrowser();
			}

			public void Dispose()
			{
				if (IsDisposed)
					return;
				IsDisposed = true;
				Disposed?.Invoke(this, new EngineDisposedEventArgs(0));
			}
		}
	}
}
