/*
 * Receives messages from one local client at a time over the named pipe "Reiss.Kiosk". StartServer
 * stops any earlier server, then starts Listen on a background task and returns at once. Listen
 * reads each line the client writes as one JSON object, deserializes it and hands it to the
 * callback. After the client disconnects, Listen waits for the next one. StopServer cancels the
 * loop and disposes the pipe.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Clients.LocalChanel.Interfaces;
using Newtonsoft.Json;
using Serilog;

namespace Clients.LocalChanel;

/// <summary>
/// Сервер именованного канала Reiss (UI)
/// </summary>
public class PipeServer : IPipeServer
{
    /// <summary>
    /// Имя канала, к которому подключается Reiss (UI)
    /// </summary>
    public const string PipeName = "Reiss.Kiosk";

    private CancellationTokenSource? _cts;
    private NamedPipeServerStream? _stream;

    public Task StartServer<T>(Action<T> callback, CancellationToken token = default)
    {
        StopServer();
        // The linked source lets StopServer end the loop even when the caller's token is never
        // cancelled.
        _cts = CancellationTokenSource.CreateLinkedTokenSource(token);
        // With one instance allowed, only a single client can be connected; others wait until this
        // one is disconnected.
        _stream = new NamedPipeServerStream(PipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        // Copied to locals so the running loop keeps its own stream and token even after a later
        // StopServer or StartServer replaces the fields.
        var stream = _stream;
        var cancellation = _cts.Token;
        Task.Run(() => Listen(stream, callback, cancellation));
        return Task.CompletedTask;
    }

    public void StopServer()
    {
        // Cancel runs before Dispose so that the error from the disposed stream passes the catch
        // filter in Listen and ends the loop instead of being logged.
        _cts?.Cancel();
        _stream?.Dispose();
        _cts = null;
        _stream = null;
    }

    /// <summary>
    /// Приём клиентов один за другим
    /// </summary>
    private static async Task Listen<T>(NamedPipeServerStream stream, Action<T> callback, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                await stream.WaitForConnectionAsync(token);
                // leaveOpen is true, so disposing the reader leaves the pipe open for the next
                // client.
                using (var reader = new StreamReader(stream, Encoding.UTF8, false, 1024, true))
                {
                    string? line;
                    // ReadLineAsync gives null once the client closes its end.
                    while ((line = await reader.ReadLineAsync()) != null)
                    {
                        // A line that is not valid JSON for T throws; the catch logs it and drops
                        // the client.
                        callback(JsonConvert.DeserializeObject<T>(line)!);
                    }
                }

                // Disconnect lets the same server stream wait for another client.
                stream.Disconnect();
            }
            catch (Exception e) when (!token.IsCancellationRequested)
            {
                Log.Warning(e, "Pipe server message failed");
                if (stream.IsConnected)
                {
                    stream.Disconnect();
                }
            }
        }
    }
}
