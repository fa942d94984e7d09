using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.BodyWornCameraService.Network.Private
{
    /// <summary>
    /// Receive and accept HTTP streaming requests.
    /// </summary>
    internal class HttpStreamingRequestListener : IHttpStreamingRequestListener
    {
        private readonly HttpListener httpListener = new HttpListener();
        private readonly CancellationTokenSource tcpListenerCts = new CancellationTokenSource();
        private readonly int port;
        private readonly string urlPrefix;
        private readonly Dictionary<IPAddress, int> hostRequestCounts = new Dictionary<IPAddress, int>();
        private readonly AuthenticationSchemes authenticationSchemes;
        private readonly HttpStreamingRequest httpStreamingRequest;
        private Task receiveConnectionsTask;
        private bool isDisposed;

        // Win32 error codes reported by HttpListenerException.
        private const int ErrorOperationAborted = 995;
        private const int ErrorSharingViolation = 32;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpStreamingRequestListener"/> class.
        /// </summary>
        /// <param name="urlPrefix">Url prefix to listen on. E.g: http://localhost:80/media/. </param>
        /// <param name="authenticationSchemes">The authentication schemes to accept in requests. </param>
        /// <param name="httpStreamingRequest">The HTTP streaming request handlers.</param>
        public HttpStreamingRequestListener(Uri urlPrefix, AuthenticationSchemes authenticationSchemes, HttpStreamingRequest httpStreamingRequest)
        {
            this.urlPrefix = urlPrefix.ToString().Replace("0.0.0.0", "+");
            this.port = urlPrefix.Port;
            this.authenticationSchemes = authenticationSchemes;
            this.httpStreamingRequest = httpStreamingRequest;
        }

        /// <summary>
        /// Occurs when a new request is receeived.
        /// </summary>
        public event EventHandler<RequestEventArgs> OnRequest;

        /// <summary>
        /// Start accepting the requests.
        /// </summary>
        public void Start()
        {
            this.ThrowIfDisposed();
            this.httpListener.AuthenticationSchemes = this.authenticationSchemes;
            this.httpListener.Prefixes.Add(this.urlPrefix);
            Log.Debug("Listening to media streaming requests on " + this.urlPrefix);
            this.httpListener.Start();
            this.receiveConnectionsTask = this.ReceiveConnectionsAsync(this.tcpListenerCts.Token);
        }

        /// <summary>
        /// Dispose this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose this object.
        /// </summary>
        /// <param name="disposing">True: Free all managed and unmanaged objects. False: Only free unmanaged.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    this.DisposeManagedResources();
                }

                this.isDisposed = true;
            }
        }

        /// <summary>
        /// Accepts requests until it is cancelled.
        /// </summary>
        /// <param name="ct">A cancellation token. </param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation. </returns>
        /// <exception cref="HttpListenerException">Whenever something, except from closing, goes wrong with the <see cref="HttpListener"/>. </exception>
        private async Task ReceiveConnectionsAsync(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    var context = await this.httpListener.GetContextAsync();
                    this.ReceiveConnectionAsync(context, ct).FailOnFaulted();
                }
                catch (HttpListenerException e)
                {
                    // This error is given when accepting a request failed because the listener was closed.
                    if (e.ErrorCode != ErrorOperationAborted)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Handle accepted request.
        /// </summary>
        /// <param name="context">The context of the request.</param>
        /// <param name="ct">A cancellation token. </param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation. </returns>
        private async Task ReceiveConnectionAsync(HttpListenerContext context, CancellationToken ct)
        {
            HttpListenerRequest request = context.Request;
            this.OnRequest?.Invoke(this, new RequestEventArgs(request));
            try
            {
                await this.ExecuteStreamingActionAsync(context, ct);
                try
                {
                    context.Response.Close();
                }
                catch (OperationCanceledException)
                {
                    // Can happen when the listener has been shutdown. Ignore this
                }
                catch (HttpListenerException)
                {
                    // Can happen when the listener has been shutdown. Ignore this
                }
            }
            catch (Exception)
            {
                try
                {
                    context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                }
                catch (ObjectDisposedException)
                {
                }
                finally
                {
                    try
                    {
                        context.Response.Close();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    catch (HttpListenerException)
                    {
                        // Can happen when the listener has been shutdown. Ignore this
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Call the defined action for the given request.
        /// </summary>
        /// <param name="context"><see cref="HttpListenerContext"/>.</param>
        /// <param name="ct">CancellationToken. </param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        private Task ExecuteStreamingActionAsync(HttpListenerContext context, CancellationToken ct)
        {
            switch (context.Request.HttpMethod)
            {
                case "GET" when this.httpStreamingRequest?.StreamingGetAction != null:
                    return this.httpStreamingRequest.StreamingGetAction(context, ct);
                case "POST" when this.httpStreamingRequest?.StreamingPostAction != null:
                    return this.httpStreamingRequest.StreamingPostAction(context, ct);
                case "PUT" when this.httpStreamingRequest?.StreamingPutAction != null:
                    return this.httpStreamingRequest.StreamingPutAction(context, ct);
                default:
                    Log.Info("Streaming request denied. Invalid HTTP request method: " + context.Request.HttpMethod);
                    context.Response.StatusCode = 400;
                    return Task.CompletedTask;
            }
        }

        private void DisposeManagedResources()
        {
            try
            {
                tcpListenerCts.Cancel();
                this.httpListener.Stop();
                try
                {
                    this.receiveConnectionsTask?.Wait();
                }
                catch (AggregateException e)
                {
                    if (!(e.InnerException is OperationCanceledException || e.InnerException is ObjectDisposedException))
                    {
                        throw;
                    }
                    // This exception is OK`. It just means that the task was cancelled (Mono: the stopped listener was disposed).
                }
                this.httpListener.Close();
                this.tcpListenerCts.Dispose();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void ThrowIfDisposed()
        {
            if (this.isDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }
    }
}
