// Stand-in for the browser's events namespace: ExamWindow.cs names DotNetBrowser.Browser.Events in a using line but
// uses none of its types, so the namespace only has to exist.
namespace DotNetBrowser.Browser.Events
{
	internal static class NamespaceMarker
	{
	}
}
