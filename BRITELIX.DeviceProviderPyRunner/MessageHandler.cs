using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BRITELIX.ErrorLogger;
using Serilog.Events;

namespace BRITELIX.DeviceProviderPyRunner
{
    /// <summary>Defines a message handler class that communicates over a <see cref="WebSocket"/>.</summary>

    internal class WebSocketMessageHandler : IMessageHandler, IDisposable
    {
        private static readonly ILoggingProvider _logger = LoggingProvider.Instance;
        protected readonly IConnectionFactory _connectionFactory;
        protected readonly Uri _endpoint;
        protected WebSocket? Socket;

        /// <summary>
        /// A null socket counts as not connected, and so does any state other than Open, such as
        /// CloseSent after a peer close.
        /// </summary>
        public bool IsConnected => Socket?.State == WebSocketState.Open;

        public event Action<Exception?> ConnectionClosed;
        public event Action ConnectionOpened;


        public WebSocketMessageHandler(Uri endpoint) : this(endpoint, new WebSocketConnectionFactory())
        {
        }

        /// <summary>Gets or sets the amount of bytes to use as buffer when guessing the size of the message.</summary>
        /// <value>The count, in bytes, of the buffer the class will use.</value>
        public int SizeHint { get; set; } = 4096;

        /// <summary>
        /// Async lock\synchronized access to web socket connector object.
        /// </summary>
        private readonly SemaphoreSlim socketLock = new(1);

        /// <summary>Initializes a new instance of the <see cref="WebSocketMessageHandler" /> class.</summary>
        /// <param name="endpoint">The location where the receiver is listening.</param>

        /// <param name="connectionFactory">The connection factory is a creator of new WebSockets.</param>
        /// <exception cref="ArgumentNullException">endpoint or connectionFactory</exception>
        public WebSocketMessageHandler(Uri endpoint, IConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory ??
                                 throw new ArgumentNullException(nameof(connectionFactory));
            _endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
        }

        /// <summary>
        /// Initializes a new WebSocket connection to the specified URI. 
            /// </summary>
        /// <returns>A task that completes once the connection is open.</returns>
        public async Task StartConnection()
        {
            // Applies to each connect attempt separately, not to the whole loop.
            var connect_timeout_ms = 10000;
            try
            {
                // The lock is held across every retry, so SendAsync calls wait until a connection
                // is open.
                await socketLock.WaitAsync();
                // Check if connection is open, probably there is hacky way of checking impl
                //  https://github.com/dotnet/WebSocketApi/issues/48
                while (Socket?.State != WebSocketState.Open)
                {
                    try
                    {
                        // Drops the previous socket before replacing it, so a failed or closed one
                        // is not kept alive.
                        Socket?.Dispose();
                        using var cts = new CancellationTokenSource();
                        cts.CancelAfter(connect_timeout_ms);
                        Socket = await _connectionFactory
                            .ConnectAsync(_endpoint, cts.Token)
                            .ConfigureAwait(false);

                        // Raised after every successful connect, while the lock is still held.
                        ConnectionOpened?.Invoke();

                    }
                    catch (Exception ex)
                    {
                        _logger.LogWithCallerDetails("", LogEventLevel.Error, ex);
                        // Fixed 2 second pause between attempts, on top of up to 10 seconds per
                        // attempt.
                        await Task.Delay(TimeSpan.FromSeconds(2));
                    }

                }

            }
            finally
            {
                socketLock.Release();
            }
        }

        /// <summary>
        /// Dynamically calculates the length of the incoming message as it reads it. 
            /// </summary>
        /// <returns>Task for waiting the received message.</returns>
        /// <exception cref="OperationCanceledException"></exception>
        /// <exception cref="ObjectDisposedException"></exception>
        public async Task<string> ReceiveAsync(CancellationToken cancellationToken)
        {
            try
            {
                // With SizeHint 4096 and a 10,000-byte message, the buffer grows 4096 to 8192 to
                // 16384 if each read fills the free space.
                var size = SizeHint;
                var buffer = new byte[size]; // Grows when the message does not fit.
                WebSocketReceiveResult? result = null;
                var index = 0;

                do
                {
                    var buff = new ArraySegment<byte>(buffer, index, size - index);
                    // With no socket, result stays null, the loop ends and an empty string is
                    // returned.
                    if (Socket != null)
                    {
                        result = await Socket.ReceiveAsync(buff, cancellationToken);

                        index += result.Count;

                        // If the buffer is filled when EOF isn't reached yet, we need to increase it, 
                            // so that the next read will read all the message.
                        if (index >= size)
                        {
                            size *= 2; // Might need another strategy but this will do for now.
                            Array.Resize(ref buffer, size);
                        }

                        // Answers the peer's close on the output side; the socket then leaves Open
                        // and IsConnected turns false.
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            await Socket
                                .CloseOutputAsync(WebSocketCloseStatus.NormalClosure,
                                    "Closed as requested.", CancellationToken.None)
                                .ConfigureAwait(false);
                        }
                    }
                } while (result?.EndOfMessage == false);

                var message = Encoding.UTF8.GetString(buffer, 0, index);
                return message;
            }
            catch (OperationCanceledException ex)
            {
                // reception was interrupted by cancellation token
                _logger.LogWithCallerDetails("", LogEventLevel.Error, ex);
                // Cancellation and disposal rethrow without closing, so ConnectionClosed is not
                // raised for them.
                throw;
            }
            catch (ObjectDisposedException ex)
            {
                // the WebSocket may be disposed from another thread (e.g. problem on the message sending)
                _logger.LogWithCallerDetails("", LogEventLevel.Error, ex);
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogWithCallerDetails("", LogEventLevel.Error, ex);
                // Any other failure closes the socket and raises ConnectionClosed before
                // rethrowing.
                await CloseAsync(ex);
                throw;
            }

        }

        /// <summary>Sends a message.</summary>
        /// <param name="message">The message.</param>
        /// <param name="cancellationToken">The token to signal the cancellation of the operation.</param>
        public async Task SendAsync(string message, CancellationToken cancellationToken)
        {
            // Empty messages and sends while disconnected are dropped silently.
            if (string.IsNullOrEmpty(message)) return;
            if (!IsConnected) return;
            // Release only when the wait succeeded; a cancelled wait must not release a slot it
            // never took.
            var lockTaken = false;
            try
            {
                // Serializes sends with each other and with StartConnection; ReceiveAsync takes no
                // lock and can run alongside a send.
                await socketLock.WaitAsync(cancellationToken);
                lockTaken = true;
                var bytes = Encoding.UTF8.GetBytes(message);
                var buffer = new ArraySegment<byte>(bytes, 0, bytes.Length);
                if (Socket != null)
                    await Socket
                        .SendAsync(buffer, WebSocketMessageType.Text, true, cancellationToken)
                        .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Send failures are logged and swallowed, so the caller never sees them.
                _logger.LogWithCallerDetails("",
                    LogEventLevel.Error,
                    ex);
            }
            finally
            {
                if (lockTaken)
                    socketLock.Release();
            }

        }

        /// <summary>Releases unmanaged and - optionally - managed resources.</summary>
        public void Dispose()
        {
            Socket?.Dispose();
            socketLock?.Dispose();
        }
        /// <summary>
        /// ex may be null, which gives a null close description.
        /// </summary>
        public async Task CloseAsync(Exception ex)
        {
            try
            {
                // A socket that is not Open is left as is, but ConnectionClosed is still raised.
                if (Socket is {State: WebSocketState.Open})
                    await Socket
                        .CloseAsync(WebSocketCloseStatus.NormalClosure, ex?.Message, CancellationToken.None)
                        .ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _logger.LogWithCallerDetails("",
                    LogEventLevel.Error,
                    exception);
            }
            finally
            {
                // Raised in every case, even when closing failed.
                ConnectionClosed?.Invoke(ex);
            }

        }
    }
}
