// Single-instance start: the first start keeps the name and listens; a later start hands its
// command-line arguments over and is told to exit.
using System.Collections.Concurrent;
using CaldaBex;
using Xunit;

namespace CaldaBex.Tests;

public class StartTests
{
	[Fact]
	public void LaterStartsHandTheirArgumentsToTheFirstAndAreToldToExit()
	{
		string id = "CaldaBexTest" + Guid.NewGuid().ToString("N");
		var received = new BlockingCollection<string[]>();
		var first = new SingletonApplicationEnforcer(a => received.Add(a.ToArray()), id);
		Assert.False(first.ShouldApplicationExit());
		// The first start's own arguments are not replayed to it.
		Assert.False(received.TryTake(out _, 300));

		// A later start from another folder sends its relative names resolved there, as the first
		// start would otherwise resolve them against its own folder.
		string own = Environment.CurrentDirectory;
		string[] typed = Environment.GetCommandLineArgs();
		try
		{
			for (int start = 0; start < 2; start++)
			{
				string folder = Directory.CreateTempSubdirectory().FullName;
				Environment.CurrentDirectory = folder;
				var later = new SingletonApplicationEnforcer(a => throw new InvalidOperationException("a later start must not listen"), id);
				Assert.True(later.ShouldApplicationExit());
				Assert.True(received.TryTake(out string[] args, 10000));
				Assert.Equal(typed[0], args[0]);
				Assert.Equal(typed.Skip(1).Select(t => Path.Combine(folder, t)), args.Skip(1));
			}
		}
		finally
		{
			Environment.CurrentDirectory = own;
		}
		Assert.Empty(received);
	}
}
