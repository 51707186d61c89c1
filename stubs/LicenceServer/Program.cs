// Stands in for the licence server, which cannot be had here: it refuses every request.
// Usage: dotnet run --project stubs/LicenceServer -- PORT   (0 picks a free port)

using LicenceServer;

var port = 0;
if (args.Length > 0 && !int.TryParse(args[0], out port))
{
    Console.Error.WriteLine("Usage: LicenceServer PORT   (0 picks a free port)");
    return 2;
}
using var server = StandInServer.Start(port);
Console.WriteLine($"Licence server stand-in listening on {server.Address} (it refuses every request). Ctrl+C stops it.");

var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
return 0;
