/*
 * Runs a local HttpListener WebSocket server and drives the static WebSocketSupport client against
 * it in the order the server reads: connect with a token, subscribe to buckets, then listen. The
 * server task reads two text frames, sends one message back and returns the two frames it read.
 * The test compares those frames and polls captured console output for the client's log of the
 * reply.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using LightClientLibrary;
using Xunit;

namespace LightClientLibrary.Tests;

public class WebSocketSupportTests
{
    [Fact]
    public async Task SendsTokenAndSubscriptionAndLogsReceivedMessage()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        using var listener = new HttpListener();
        // HttpListener prefixes must end in a slash; the client's URI without one still falls
        // under this prefix.
        listener.Prefixes.Add($"http://127.0.0.1:{port}/riak/websocket/");
        listener.Start();
        var server = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            var buffer = new byte[1024];
            // Each ReceiveAsync reads one frame into the shared 1 KB buffer, and the frame is
            // decoded before the next receive overwrites it.
            var token = await socket.ReceiveAsync(buffer, CancellationToken.None);
            var first = Encoding.UTF8.GetString(buffer, 0, token.Count);
            var subscription = await socket.ReceiveAsync(buffer, CancellationToken.None);
            var second = Encoding.UTF8.GetString(buffer, 0, subscription.Count);
            await socket.SendAsync(Encoding.UTF8.GetBytes("bucket a changed"), WebSocketMessageType.Text, true, CancellationToken.None);
            return (first, second);
        });

        var log = new StringWriter();
        var console = Console.Out;
        // Synchronized lets the background listening loop write to the log while the test thread
        // reads it.
        Console.SetOut(TextWriter.Synchronized(log));
        try
        {
            WebSocketSupport.WebSocketUri = new Uri($"ws://127.0.0.1:{port}/riak/websocket");
            await WebSocketSupport.InitializeWebSocketAsync("t0ken");
            await WebSocketSupport.SubscribeToBucketsAsync(new[] { "a", "b" });
            // Not awaited, so the listening loop keeps running in the background while the test
            // waits on the server.
            _ = WebSocketSupport.ListenForMessagesAsync();

            // The 20 s bound turns a client that never sends into a test failure instead of a
            // hang.
            var (first, second) = await server.WaitAsync(TimeSpan.FromSeconds(20));
            Assert.Equal("{Authorization t0ken}", first);
            Assert.Equal("SUBSCRIBE a b", second);
            // The log line is written asynchronously, so this polls up to 100 times at 100 ms,
            // about 10 s, before the final assertion.
            for (var i = 0; i < 100 && !log.ToString().Contains("Received message: bucket a changed"); i++)
            {
                await Task.Delay(100);
            }

            Assert.Contains("Received message: bucket a changed", log.ToString());
        }
        finally
        {
            // Restores the real console even when an assertion throws, so later tests do not write
            // into this log.
            Console.SetOut(console);
        }
    }
}
