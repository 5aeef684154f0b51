// Stand-in for the browser's logger settings MainWindow sets (FileLoggingEnabled, Level, OutputFile); nothing is logged.
using System.Diagnostics;

namespace DotNetBrowser.Logging
{
	public sealed class LoggerProvider
	{
		public static LoggerProvider Instance { get; } = new LoggerProvider();

		private LoggerProvider()
		{
		}

		public bool FileLoggingEnabled { get; set; }
		public SourceLevels Level { get; set; }
		public string OutputFile { get; set; }
	}
}
