using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Plugin.Tests;

/// <summary>
/// Local HTTP listener standing for the Reiss service: records "METHOD route body" of each request and answers
/// with the status set for its route (200 by default; 0: no answer until disposed) and Body.
/// </summary>
public sealed class ReissListener : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly BlockingCollection<string> _requests = new();

    public ReissListener()
    {
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
        port.Stop();
        _listener.Prefixes.Add(Url);
        _listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                Answer(await _listener.GetContextAsync());
            }
        });
    }

    public string Url { get; }
    public Dictionary<string, int> Statuses { get; } = [];
    public byte[] Body { get; set; } = [];

    /// <summary>
    /// The next request to the route (others are passed over), or "none" after timeout ms
    /// </summary>
    public string Next(string route, int timeout = 5000)
    {
        while (_requests.TryTake(out var request, timeout))
        {
            if (request.StartsWith(route))
            {
                return request;
            }
        }

        return "none";
    }

    public void Dispose() => _listener.Close();

    private void Answer(HttpListenerContext context)
    {
        var route = $"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath.Trim('/')}";
        var status = Statuses.TryGetValue(route, out var value) ? value : 200;
        if (status == 0)
        {
            return;
        }

        _requests.Add($"{route} {new StreamReader(context.Request.InputStream).ReadToEnd()}".Trim());
        context.Response.StatusCode = status;
        context.Response.ContentLength64 = Body.Length;
        context.Response.OutputStream.Write(Body, 0, Body.Length);
        context.Response.Close();
    }
}
