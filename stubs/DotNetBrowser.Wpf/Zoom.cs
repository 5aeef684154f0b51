// Stand-in for the browser's zoom: the Level values the windows name and IZoom (Level, In, Out, Reset), which
// steps through those levels.
using System;

namespace DotNetBrowser.Zoom
{
	public enum Level
	{
		P25, P33, P50, P67, P75, P80, P90, P100, P110, P125, P150, P175, P200, P250, P300, P400, P500
	}

	public interface IZoom
	{
		Level Level { get; set; }
		void In();
		void Out();
		void Reset();
	}

	internal sealed class StandInZoom : IZoom
	{
		public Level Level { get; set; } = Level.P100;

		public void In()
		{
			if (Level < Level.P500)
				Level = Level + 1;
		}

		public void Out()
		{
			if (Level > Level.P25)
				Level = Level - 1;
		}

		public void Reset()
		{
			Level = Level.P100;
		}
	}
}
