/*
 * Runs a minimal SMTP server on a free loopback port and records every message body it receives.
 * `AcceptAsync` loops in the background from construction and starts a `ServeAsync` per connection
 * without awaiting it. Connections can therefore run at once, which is why adding to `Messages`
 * takes a lock. Dispose cancels the accept loop and stops the listener.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace HRSystem.Tests.Support;

/// <summary>
/// A local SMTP server that keeps each message it receives, for tests of the mail the API sends.
/// </summary>
public sealed class SmtpSink : IDisposable
{
    /// <summary>
    /// Port 0 lets the system choose a free port; `Port` reads the actual one after `Start`.
    /// </summary>
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private readonly CancellationTokenSource _stop = new();

    public SmtpSink()
    {
        _listener.Start();
        // The accept loop's task is discarded.
        _ = AcceptAsync();
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public List<string> Messages { get; } = new();

    private async Task AcceptAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            // Cancellation from Dispose ends the loop through this catch.
            try { client = await _listener.AcceptTcpClientAsync(_stop.Token); }
            catch (OperationCanceledException) { return; }
            _ = ServeAsync(client);
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        var stream = client.GetStream();
        var reader = new StreamReader(stream, Encoding.ASCII);
        var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
        await writer.WriteLineAsync("220 sink");
        while (await reader.ReadLineAsync() is { } line)
        {
            // Only the first word is inspected, in upper case, so "ehlo host" becomes `EHLO`.
            var command = line.Split(' ')[0].ToUpperInvariant();
            if (command == "DATA")
            {
                await writer.WriteLineAsync("354 end with .");
                var message = new StringBuilder();
                // Lines are collected until a line holding just "."; the stored text includes the
                // headers, and dot-prefixed lines are kept as received.
                while (await reader.ReadLineAsync() is { } data && data != ".")
                    message.AppendLine(data);
                lock (Messages) Messages.Add(message.ToString());
                await writer.WriteLineAsync("250 queued");
            }
            else if (command == "QUIT")
            {
                await writer.WriteLineAsync("221 bye");
                return;
            }
            else
            {
                // Every other command, such as `MAIL` or `RCPT`, is accepted with a 250 reply.
                await writer.WriteLineAsync(command == "EHLO" ? "250 sink" : "250 ok");
            }
        }
    }

    public void Dispose()
    {
        // Cancelling first lets a pending accept end in `OperationCanceledException`; sessions
        // already open are not awaited.
        _stop.Cancel();
        _listener.Stop();
    }
}
