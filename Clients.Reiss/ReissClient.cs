/*
 * Calls the Reiss HTTP service through one HttpClient whose base address is the configured Url.
 * Every call goes through SendAsync, which adds a bearer token, sends any body as JSON and turns a
 * non-success status into a ReissException. Registration, ShowOrder, UnShowOrder and
 * NotifyTerminalConfigurationChanged block the calling thread until the response arrives.
 * HealthCheck, DownloadClient and PostTerminalRegistration are awaited.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Clients.Reiss.Enums;
using Clients.Reiss.Exceptions;
using Clients.Reiss.Interfaces;
using Clients.Reiss.Models;
using Clients.Reiss.Models.Order;
using Newtonsoft.Json;

namespace Clients.Reiss;

/// <summary>
/// Клиент сервиса Reiss по HTTP с JSON
/// </summary>
public class ReissClient : IReissClient
{
    /// <summary>
    /// Kept by reference, so the Token and Terminal are read again on every call.
    /// </summary>
    private readonly ReissServiceConfiguration _configuration;
    private readonly HttpClient _httpClient;

    public ReissClient(ReissConfiguration configuration)
    {
        _configuration = configuration.Reiss;
        _httpClient = new HttpClient { BaseAddress = new Uri(_configuration.Url) };
    }

    public async Task<bool> HealthCheck()
    {
        try
        {
            // Only a ReissException counts as unhealthy; other exceptions, such as a failed
            // connection, reach the caller.
            using var response = await SendAsync(HttpMethod.Get, "health");
            return true;
        }
        catch (ReissException)
        {
            return false;
        }
    }

    /// <summary>
    /// If Terminal is null, the request is sent with no body.
    /// </summary>
    public void Registration() => Send(HttpMethod.Post, "registration", _configuration.Terminal);

    public void ShowOrder(Order order) => Send(HttpMethod.Post, "order", order);

    public void UnShowOrder() => Send(HttpMethod.Delete, "order");

    public async Task<bool> DownloadClient(string path, int timeout, IProgress<double> progress, CancellationToken token)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
        cts.CancelAfter(TimeSpan.FromMinutes(timeout));

        // The response is streamed, so large installers are copied chunk by chunk under the same
        // timeout.
        using var response = await SendAsync(HttpMethod.Get, "installer", token: cts.Token);
        var length = response.Content.Headers.ContentLength;
        using var source = await response.Content.ReadAsStreamAsync();
        using var file = File.Create(path);

        var buffer = new byte[81920];
        long written = 0;
        int read;
        while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cts.Token)) > 0)
        {
            await file.WriteAsync(buffer, 0, read, cts.Token);
            written += read;
            if (length > 0)
            {
                // For example, with a Content-Length of 200000, the first 81920-byte chunk reports
                // 40.96. Without a length, nothing is reported.
                progress.Report(100.0 * written / length.Value);
            }
        }

        // A stream shorter than Content-Length gives false and leaves the partial file on disk.
        return length == null || written == length;
    }

    public void NotifyTerminalConfigurationChanged(ReissTerminalConfiguration terminal, string token) =>
        Send(HttpMethod.Put, "terminals", terminal, token);

    public async Task<ReissTerminalConfiguration> PostTerminalRegistration(ReissTerminalConfiguration terminal, CancellationToken token = default)
    {
        using var response = await SendAsync(HttpMethod.Post, "terminals", terminal, token: token);
        return JsonConvert.DeserializeObject<ReissTerminalConfiguration>(await response.Content.ReadAsStringAsync())!;
    }

    /// <summary>
    /// Blocks until the response arrives and disposes it unread. GetResult rethrows a
    /// ReissException unwrapped.
    /// </summary>
    private void Send(HttpMethod method, string uri, object? body = null, string? accessToken = null) =>
        SendAsync(method, uri, body, accessToken).GetAwaiter().GetResult().Dispose();

    /// <summary>
    /// Запрос к сервису; отказ сервиса становится ReissException
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string uri, object? body = null, string? accessToken = null, CancellationToken token = default)
    {
        using var request = new HttpRequestMessage(method, uri);
        // An explicit accessToken takes the place of the configured one.
        request.Headers.Add("Authorization", "Bearer " + (accessToken ?? _configuration.Token));
        if (body != null)
        {
            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        // The call returns once the headers arrive; the caller owns the response and must dispose
        // it.
        var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
        {
            return response;
        }

        response.Dispose();
        // A 409 gives ErrorType.Conflict with the message "Reiss: 409 Conflict", a 401 gives
        // Unauthorized, and any other status gives Failed.
        throw new ReissException(response.StatusCode switch
        {
            HttpStatusCode.Conflict => ErrorType.Conflict,
            HttpStatusCode.Unauthorized => ErrorType.Unauthorized,
            _ => ErrorType.Failed
        }, $"Reiss: {(int)response.StatusCode} {response.ReasonPhrase}");
    }
}
