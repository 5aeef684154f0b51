// Stands in for the vendor's update and licence service that DatalayerClass calls at CALMEVEL_SERVER.
// Usage: dotnet VendorServer.dll <port> <latest version>; it listens on 127.0.0.1 only.
//   GET  /version   {"version":"<latest version>"}
//   POST /activate  always refused: {"te_status":false,"te_message":...}
//   POST /validate  every file sent is answered invalid: [{"file_id":..,"file_purchase_key":..,"te_status":false}]
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

if (args.Length < 2 || !int.TryParse(args[0], out int port))
{
	Console.Error.WriteLine("usage: VendorServer <port> <latest version>");
	return 2;
}
string latest = args[1];

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"listening on http://127.0.0.1:{port}/");

while (true)
{
	HttpListenerContext context = await listener.GetContextAsync();
	string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
	string method = context.Request.HttpMethod, path = context.Request.Url.AbsolutePath.TrimEnd('/');
	JsonNode reply = null;
	if (method == "GET" && path == "/version")
	{
		reply = new JsonObject { ["version"] = latest };
	}
	else if (method == "POST" && path == "/activate")
	{
		reply = new JsonObject { ["te_status"] = false, ["te_message"] = "Activation refused: this service activates no file." };
	}
	else if (method == "POST" && path == "/validate")
	{
		var files = new JsonArray();
		try
		{
			foreach (JsonNode file in JsonNode.Parse(body)?["files"]?.AsArray() ?? new JsonArray())
			{
				files.Add(new JsonObject { ["file_id"] = file?["file_id"]?.DeepClone(), ["file_purchase_key"] = file?["file_purchase_key"]?.DeepClone(), ["te_status"] = false });
			}
			reply = files;
		}
		catch (JsonException)
		{
			context.Response.StatusCode = 400;
		}
	}
	else
	{
		context.Response.StatusCode = 404;
	}
	if (reply != null)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
		context.Response.ContentType = "application/json";
		context.Response.OutputStream.Write(bytes);
	}
	context.Response.Close();
}
