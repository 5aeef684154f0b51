// The vendor service as DatalayerClass talks to it: the update check, online activation and the
// launch validity check, against the stand-in server started on a free loopback port.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaldaBex.Tests;

/// <summary>
/// Starts the vendor server once for every test in the class and points CALMEVEL_SERVER at the
/// address it prints; Dispose kills the process and clears that variable.
/// </summary>
public sealed class VendorServerFixture : IDisposable
{
	public const string Latest = "9.9.9";
	readonly Process server;

	public VendorServerFixture()
	{
		// The server gets the DLL copied beside the tests, a loopback port from FreePort and
		// Latest as the version it reports, and its output is redirected so the address can be
		// read.
		server = Process.Start(new ProcessStartInfo("dotnet")
		{
			ArgumentList = { Path.Combine(AppContext.BaseDirectory, "VendorServer.dll"), FreePort().ToString(), Latest },
			RedirectStandardOutput = true,
			UseShellExecute = false,
		});
		// The server prints its address once it listens.
		string line = server.StandardOutput.ReadLine();
		// Keeps the line from its first "http" onward, dropping whatever the server prints before
		// the address.
		Environment.SetEnvironmentVariable("CALMEVEL_SERVER", line.Substring(line.IndexOf("http")));
	}

	/// <summary>
	/// Port 0 lets the operating system pick a free port; the listener stops before returning, so
	/// the port is free at that moment but not held.
	/// </summary>
	public static int FreePort()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	public void Dispose()
	{
		server.Kill();
		server.WaitForExit();
		Environment.SetEnvironmentVariable("CALMEVEL_SERVER", null);
	}
}

public class VendorServiceTests : IClassFixture<VendorServerFixture>
{
	readonly DatalayerClass dl = new DatalayerClass();

	/// <summary>
	/// Taking the fixture here makes xUnit start the server before this class's first test and
	/// dispose it after the last.
	/// </summary>
	public VendorServiceTests(VendorServerFixture server) { }

	[Fact]
	public void UpdateCheckGivesTheServersVersionAndTheMainWindowOffersIt()
	{
		// With Latest "9.9.9", the check below compares 999 against the current version with its
		// dots removed.
		string found = dl.checkUpdate();

		Assert.Equal(VendorServerFixture.Latest, found);
		// MainWindow compares the two as whole numbers once the dots are gone.
		Assert.True(Convert.ToInt64(found.Replace(".", "")) > Convert.ToInt64(dl.Get_Current_Version().Replace(".", "")));
	}

	[Fact]
	public void ActivationIsRefusedWithAMessage()
	{
		ActivationReturnViewModel reply = dl.PostRemoteServer("purchase", "activation",
			Convert.ToBase64String("no_machine_id"u8.ToArray()), IPAddress.Loopback.ToString(), "4242");

		Assert.False(reply.te_status);
		Assert.False(string.IsNullOrEmpty(reply.te_message));
		Assert.Null(reply.te_dec_key);
	}

	[Fact]
	public void ValidityCheckRefusesEveryFileItIsSent()
	{
		// The body MainWindow.check_activation_validity builds.
		string json = new JObject(new JProperty("files", new JArray(
			new JObject(new JProperty("file_id", 7L), new JProperty("file_purchase_key", "p7"), new JProperty("te_status", true)),
			new JObject(new JProperty("file_id", 9L), new JProperty("file_purchase_key", "p9"), new JProperty("te_status", true))))).ToString();

		List<FileValidViewModel> reply = dl.CheckActivationValidity(json);

		Assert.Equal(new long[] { 7, 9 }, reply.Select(p => p.file_id));
		Assert.Equal("p9", reply[1].file_purchase_key);
		Assert.All(reply, p => Assert.False(p.te_status));
	}

	[Fact]
	public void UnreachableServiceGivesNullForEveryCall()
	{
		string running = Environment.GetEnvironmentVariable("CALMEVEL_SERVER");
		// Nothing listens on a port just freed, so every call fails to connect, and each is
		// expected to give null instead of throwing.
		Environment.SetEnvironmentVariable("CALMEVEL_SERVER", $"http://{IPAddress.Loopback}:{VendorServerFixture.FreePort()}/");
		try
		{
			Assert.Null(dl.checkUpdate());
			Assert.Null(dl.PostRemoteServer("p", "a", "m", "i", "1"));
			Assert.Null(dl.CheckActivationValidity("{\"files\":[]}"));
		}
		finally
		{
			// Restores the real address so other tests in the class still reach the server.
			Environment.SetEnvironmentVariable("CALMEVEL_SERVER", running);
		}
	}
}
