// Stand-in for a JavaScript object handed back to .NET: only its Properties, set and read by name.
using System.Collections.Generic;

namespace DotNetBrowser.Js
{
	public interface IJsObject
	{
		IDictionary<string, object> Properties { get; }
	}

	internal sealed class StandInJsObject : IJsObject
	{
		public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
	}
}
