/*
 * Keeps one shared client websocket to a storage server. InitializeWebSocketAsync stores a token
 * and connects using the process's default credentials, then sends the token.
 * SubscribeToBucketsAsync stores a bucket list and sends a subscribe message.
 * ListenForMessagesAsync loops without end and logs incoming text. Whenever the socket stops being
 * open or a receive throws, it replaces the socket, waits a second, reconnects with the stored
 * token and resubscribes with the stored buckets. All state is static, so every caller shares the
 * same socket, token and bucket list.
 */
namespace LightClientLibrary;

using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using ELTATIX.Loggers;

public static class WebSocketSupport
{
    /// <summary>
    /// Reassigned with a fresh instance after each disconnect; each replacement repeats this 15
    /// second keep-alive setting.
    /// </summary>
    public static ClientWebSocket WebSocket { get; set; } = new()
        { Options = { KeepAliveInterval = TimeSpan.FromSeconds(15) } };

    /// <summary>
    /// Address of the storage server's websocket endpoint.
    /// </summary>
    public static Uri WebSocketUri { get; set; } = new Uri("wss://storage.example/riak/websocket");

    static private LoggingService loggingService { get; set; } = new LoggingService();

    /// <summary>
    /// Holds the last list given to SubscribeToBucketsAsync. It is null until then, and while it is
    /// null, reconnects skip resubscribing.
    /// </summary>
    static private IList<string> s_bucketIds;

    /// <summary>
    /// Holds the token from the latest effective InitializeWebSocketAsync call and is reused on
    /// every reconnect.
    /// </summary>
    static private string s_token;

    public static async Task InitializeWebSocketAsync(string token)
    {
        // An already open socket makes the call log an error and return, so neither the stored
        // token nor the connection changes.
        if (WebSocket.State == WebSocketState.Open)
        {
            loggingService.LogError($"WebSocket is open already");
            return;
        }

        s_token = token;

        // These options have to be set before ConnectAsync, since a socket's options cannot change
        // once connecting starts.
        WebSocket.Options.SetRequestHeader("Connection", "Upgrade");
        WebSocket.Options.SetRequestHeader("Upgrade", "websocket");
        WebSocket.Options.CollectHttpResponseDetails = true;

        // WebSocketConnect logs connect failures and swallows them, so this can return with the
        // socket not open. Only a failed token send throws.
        await WebSocketConnect().ConfigureAwait(false);
    }

    public static async Task ListenForMessagesAsync()
    {
        // A text message longer than 1024 bytes arrives over several receives and is logged piece
        // by piece.
        byte[] buffer = new byte[1024];

        while (true)
        {
            try
            {
                // Leaves the loop once the state is no longer Open, for example after the close
                // handshake below completes.
                while (WebSocket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await WebSocket.ReceiveAsync(
                        new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);

                    switch (result.MessageType)
                    {
                        case WebSocketMessageType.Text:
                            string message = Encoding.UTF8.GetString(buffer, 0, result.Count);
                            loggingService.LogInfo($"Received message: {message}");

                            break;

                        case WebSocketMessageType.Close:
                            // this is the closing handshake, initiated by the server
                            await WebSocket.CloseOutputAsync(
                                WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
                            break;

                        default:
                            loggingService.LogError($"Websocket received a {result.MessageType} {result}");
                            // won't happen in this project, not sent a Binary message
                            await WebSocket.CloseOutputAsync(
                                WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
                            break;
                    }
                }

                // Also reached when a connect failed and the socket never opened. This reconnect
                // has no inner try, so its failures fall into the catch blocks below.
                WebSocket.Dispose();
                WebSocket = new ClientWebSocket() { Options = { KeepAliveInterval = TimeSpan.FromSeconds(15) } };
                await Task.Delay(1000).ConfigureAwait(false);

                // try to reconnect
                await InitializeWebSocketAsync(s_token).ConfigureAwait(false);
                // Resends the last subscription, because the new socket starts with none.
                if (s_bucketIds != null)
                    await SubscribeToBucketsAsync(s_bucketIds).ConfigureAwait(false);
            }
            catch (WebSocketException ex)
            {
                // log the websocket exception
                loggingService.LogError(ex, ex.Message);
                // Same replace, wait, reconnect and resubscribe steps as the generic catch below.
                WebSocket.Dispose();
                WebSocket = new ClientWebSocket() { Options = { KeepAliveInterval = TimeSpan.FromSeconds(15) } };
                await Task.Delay(1000).ConfigureAwait(false);

                try
                {
                    // try to reconnect
                    await InitializeWebSocketAsync(s_token).ConfigureAwait(false);
                    if (s_bucketIds != null)
                        await SubscribeToBucketsAsync(s_bucketIds).ConfigureAwait(false);
                }
                catch (Exception reconnectEx)
                {
                    // A failed reconnect is only logged. The outer loop then finds the socket not
                    // open and retries a second later.
                    loggingService.LogError(reconnectEx, "Websocket exception");
                }

            }
            catch (Exception ex)
            {
                //log the generic exception
                loggingService.LogError(ex, "Websocket exception");

                // The socket is replaced here, because a used ClientWebSocket cannot connect again.
                WebSocket.Dispose();
                WebSocket = new ClientWebSocket() { Options = { KeepAliveInterval = TimeSpan.FromSeconds(15) } };
                await Task.Delay(1000).ConfigureAwait(false);

                try
                {
                    // try to reconnect
                    await InitializeWebSocketAsync(s_token).ConfigureAwait(false);
                    if (s_bucketIds != null)
                        await SubscribeToBucketsAsync(s_bucketIds).ConfigureAwait(false);
                }
                catch (Exception reconnectEx)
                {
                    loggingService.LogError(reconnectEx, "Websocket exception");
                }

            }
        }
    }

    public static async Task SubscribeToBucketsAsync(IList<string> bucketIds)
    {
        // Stored before sending, so a reconnect resends this list even if this send fails.
        s_bucketIds = bucketIds; 
        // For ["a", "b"] the message is "SUBSCRIBE a b".
        string subscribeMessage = "SUBSCRIBE " + string.Join(" ", bucketIds);
        ArraySegment<byte> buffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(subscribeMessage));

        await WebSocket.SendAsync(buffer, WebSocketMessageType.Text, true,
            CancellationToken.None).ConfigureAwait(false);
    }


    private static async Task WebSocketConnect()
    {
        using SocketsHttpHandler handler = new() { Credentials = CredentialCache.DefaultCredentials };

        try
        {
            //try creating the websocket
            using (HttpMessageInvoker invoker = new HttpMessageInvoker(handler))
            {
                await WebSocket.ConnectAsync(WebSocketUri, invoker, CancellationToken.None).ConfigureAwait(true);
                loggingService.LogInfo("Websocket connection started");
            }
        }
        catch (WebSocketException ex)
        {
            //Loggers ConsoleLogger error trying to connect websocket
            loggingService.LogError(ex, ex.Message);
            // No token is sent after a failed connect, and the socket stays not open.
            return;
        }
        catch (Exception ex)
        {
            //Loggers ConsoleLogger error trying to connect websocket
            loggingService.LogError(ex, "An exception occurred while creating a websocket");
            return;
        }


        //send the authorization token for server verification
        string authorizationMessage = "{Authorization " + s_token + "}";
        ArraySegment<byte> buffer = new(Encoding.UTF8.GetBytes(authorizationMessage));

        try
        {
            await WebSocket.SendAsync(buffer, WebSocketMessageType.Text, true,
                CancellationToken.None).ConfigureAwait(false);
            loggingService.LogInfo("Websocket connection established");
        }
        catch (Exception ex)
        {
            //Loggers ConsoleLogger error trying to send authorization token for websocket
            loggingService.LogError(ex, "An exception occurred while sending an authorization token for websocket");
            // Rethrown so that InitializeWebSocketAsync fails, and in the listener the reconnect's
            // catch logs it.
            throw;
        }
    }
}
