/*
 * Static startup hook with an empty body; the private constructor blocks instances.
 */
#pragma warning disable

internal sealed class Module1
{
	private Module1()
	{
	}

	internal static void InitializeStartup()
	{
	}
}
