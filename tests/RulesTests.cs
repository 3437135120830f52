/*
 * Tests for the Reiss client, the configuration service and the pipe server, each run against a
 * local ReissListener, a temporary file or the fixed pipe. The client tests map HTTP status codes
 * to error types and check that a download writes the whole body and reports progress. The
 * configuration test checks saving, reloading, the Changed notification and DPAPI encryption. The
 * pipe test checks that the server can be started again after it is stopped.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Clients.LocalChanel;
using Clients.Reiss;
using Clients.Reiss.Enums;
using Clients.Reiss.Exceptions;
using Clients.Reiss.Helpers;
using Clients.Reiss.Models;
using Clients.Reiss.Models.Order;
using Plugin.Sdk.Services;
using Xunit;

namespace Plugin.Tests;

public class RulesTests
{
    [Fact]
    public async Task ClientMapsFailuresToErrorTypes()
    {
        // 409 on the terminal update must give Conflict and 401 on showing an order must give
        // Unauthorized, both thrown as ReissException. A 503 on health makes HealthCheck return
        // false instead of throwing.
        using var reiss = new ReissListener { Statuses = { ["PUT terminals"] = 409, ["POST order"] = 401, ["GET health"] = 503 } };
        var client = new ReissClient(new ReissConfiguration { Reiss = { Url = reiss.Url } });

        Assert.Equal(ErrorType.Conflict, Assert.Throws<ReissException>(() => client.NotifyTerminalConfigurationChanged(new ReissTerminalConfiguration(), "token")).Code);
        Assert.Equal(ErrorType.Unauthorized, Assert.Throws<ReissException>(() => client.ShowOrder(new Order())).Code);
        Assert.False(await client.HealthCheck());
    }

    [Fact]
    public async Task DownloadWritesFileAndReportsProgressTo100()
    {
        // The listener sends 200 000 zero bytes as the body. The file must end up exactly that
        // long, and the last progress report must be 100.
        using var reiss = new ReissListener { Body = new byte[200_000] };
        var path = Path.GetTempFileName();
        var progress = new LastProgress();

        Assert.True(await new ReissClient(new ReissConfiguration { Reiss = { Url = reiss.Url } }).DownloadClient(path, 1, progress, default));
        Assert.Equal(200_000, new FileInfo(path).Length);
        Assert.Equal(100, progress.Last);
        File.Delete(path);
    }

    [Fact]
    public void ConfigurationIsSavedReloadedPublishedAndEncrypted()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        var service = new RemoteConfigurationService<ReissConfiguration>(path);
        ReissConfiguration? changed = null;
        using var subscription = service.Changed.Subscribe(configuration => changed = configuration);

        service.Configuration.Reiss.Token = "secret-token";
        // Save publishes the same Configuration instance on Changed. A second service opened on
        // the same path reads the saved token back.
        service.Save();
        Assert.Same(service.Configuration, changed);
        Assert.Equal("secret-token", new RemoteConfigurationService<ReissConfiguration>(path).Configuration.Reiss.Token);

        // EncryptedConfiguration is Base64 of bytes protected with DPAPI for the current user and
        // no extra entropy. The raw bytes hide the token, and Unprotect brings it back.
        var encrypted = Convert.FromBase64String(service.EncryptedConfiguration);
        Assert.DoesNotContain("secret-token", Encoding.UTF8.GetString(encrypted));
        Assert.Contains("secret-token", Encoding.UTF8.GetString(ProtectedData.Unprotect(encrypted, null, DataProtectionScope.CurrentUser)));
        File.Delete(path);
    }

    [Fact]
    public void PipeServerStartsAgainAfterStop()
    {
        var server = new PipeServer();
        var received = new BlockingCollection<ReissOrderHandler>();
        server.StartServer<ReissOrderHandler>(received.Add);
        // Stopping and starting again must leave a working listener: one JSON line from Open has
        // to arrive within five seconds.
        server.StopServer();
        server.StartServer<ReissOrderHandler>(received.Add);

        var orderId = Guid.NewGuid();
        PluginHost.Open(orderId);
        Assert.True(received.TryTake(out var message, 5000));
        Assert.Equal(orderId, message.OrderId);
        server.StopServer();
    }

    /// <summary>
    /// Keeps only the most recent value passed to Report, so the test can read the final progress.
    /// </summary>
    private class LastProgress : IProgress<double>
    {
        public double Last { get; private set; }
        public void Report(double value) => Last = value;
    }
}
