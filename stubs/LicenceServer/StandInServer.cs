// Stands in for the licence server, which cannot be had here. It answers every request
// (activation, refresh, trial, consumption, device list, release, telemetry) with a refusal, in
// the JSON shape the licensing client reads, so no licence is ever issued.

using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LicenceServer;

/// <summary>An HTTP server on 127.0.0.1 that refuses every request.</summary>
public sealed class StandInServer : IDisposable
{
    /// <summary>The words of every refusal.</summary>
    public const string Refusal = "This is the licence server stand-in: it refuses every request.";

    private readonly HttpListener _listener;

    private StandInServer(HttpListener listener, int port)
    {
        _listener = listener;
        Port = port;
        _ = Task.Run(ServeAsync);
    }

    /// <summary>The port it listens on.</summary>
    public int Port { get; }

    /// <summary>Its address, for the client's server setting.</summary>
    public string Address => $"http://127.0.0.1:{Port}";

    /// <summary>Starts listening on the port, or on a free one when the port is 0.</summary>
    public static StandInServer Start(int port)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        return new StandInServer(listener, port);
    }

    /// <summary>Stops listening.</summary>
    public void Dispose() => _listener.Close();

    private async Task ServeAsync()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException or InvalidOperationException) { return; }

            // A trial is refused as "no trial plan"; everything else as "this device is not authorised".
            var code = context.Request.Url?.AbsolutePath.TrimEnd('/').EndsWith("/trial") == true ? "NoTrialPlan" : "DeviceNotAuthorized";
            var body = Encoding.UTF8.GetBytes($"{{\"success\":false,\"code\":\"{code}\",\"message\":\"{Refusal}\"}}");
            try
            {
                context.Response.StatusCode = 403;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
            catch (HttpListenerException)
            {
                // The client went away before the refusal reached it.
            }
        }
    }
}
