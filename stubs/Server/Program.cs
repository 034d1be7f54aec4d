// Stands in for the app's backend: `dotnet run --project stubs/Server [dataDir] [port]`.
// The data folder and port also come from ZENTETO_SERVER_DATA and ZENTETO_SERVER_PORT.
using Server;

var dataDir = args.Length > 0 ? args[0]
    : Environment.GetEnvironmentVariable("ZENTETO_SERVER_DATA") ?? "server-data";
var portText = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("ZENTETO_SERVER_PORT");
var port = int.TryParse(portText, out var p) ? p : 5080;

var app = ServerHost.Start(dataDir, port);
Console.WriteLine($"Backend at {ServerHost.ApiAddress(app)} (data in {Path.GetFullPath(dataDir)}). Ctrl+C stops it.");
app.WaitForShutdown();
