namespace Telvonex.OptimizerCommon.DriverCommands
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Text.RegularExpressions;
	using System.Threading;
	using System.Threading.Tasks;
	using Telvonex.OptimizerCommon.Network;
	using VideoOS.Platform;
	using Log = Telvonex.LoggerRegistryConfig.Log;

	/// <summary>
	/// Allows sending dirver-command requests and receiving async responses.
	/// </summary>
	[Localizable(false)]
	public class DriverCommandSender : IDeviceDriver, ISendDriverCommands
	{
		private static int requestIdCounter;
		private readonly FQID fqid;
		private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);

		public DriverCommandSender(FQID cameraFqid)
		{
			fqid = cameraFqid;
			LoggingEnabled = true;
			LoggingMaxResponseLength = 256;
		}

		public event SendCommandEventHandler OnSendDriverCommand;

		public FQID Fqid
		{
			get
			{
				return fqid;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating wether logging to log file should be enabled.
		/// </summary>
		public bool LoggingEnabled { get; set; }

		/// <summary>
		/// Gets or sets the maximum response length to log.
		/// If logging is enabled and the length of the response is above this length, the response will be truncated in the log file.
		/// </summary>
		public int LoggingMaxResponseLength { get; set; }

		/// <summary>
		/// Gets the capabilities that this deviceDriver supports.
		/// </summary>
		public DeviceDriverCapability Capabilities
		{
			get
			{
				return DeviceDriverCapability.None;
			}
		}

		/// <summary>
		/// Takes the send lock, so one command at a time has a service listening on this sender,
		/// and starts that service; the lock is released again if the service can't start.
		/// </summary>
		private async Task<IDriverCommandService> StartCommandServiceAsync(CancellationToken ct)
		{
			await sendLock.WaitAsync(ct);
			try
			{
				IDriverCommandService commandService = new DriverCommandService();
				commandService.AddSender(this);
				commandService.Start();
				return commandService;
			}
			catch
			{
				sendLock.Release();
				throw;
			}
		}

		public async Task<string> SendGetCommandAsync(string path, string query, CancellationToken ct = default(CancellationToken))
		{
			var stopwatch = new Stopwatch();
			stopwatch.Start();

			IDriverCommandService commandService = await StartCommandServiceAsync(ct);

			try
			{
				int requestId = Interlocked.Increment(ref requestIdCounter) - 1;
				if (LoggingEnabled)
				{
					Log.Debug($"[{requestId}]Sending GET command: {path}?{query}");
				}

				using (var asyncRequestData = new AsyncRequestData())
				{
					OnSendDriverCommand(this, new SendCommandEventArgs(fqid, Verb.GET, path, query, asyncRequestData));

					string result = await asyncRequestData.GetResponseAsync(30000, ct);

					stopwatch.Stop();
					LogResponse(requestId, result, stopwatch.Elapsed);

					return result;
				}
			}
			finally
			{
				commandService.Stop();
				sendLock.Release();
			}
		}

		public async Task<string> SendPostCommandAsync(string path, string postData, CancellationToken ct = default(CancellationToken))
		{
			var stopwatch = new Stopwatch();
			stopwatch.Start();

			IDriverCommandService commandService = await StartCommandServiceAsync(ct);

			try
			{
				int requestId = Interlocked.Increment(ref requestIdCounter) - 1;
				if (LoggingEnabled)
				{
					Log.Debug($"[{requestId}]Sending POST command: {path}: {postData.Replace('\n', ' ')}");
				}

				using (var asyncRequestData = new AsyncRequestData())
				{
					OnSendDriverCommand(this, new SendCommandEventArgs(fqid, Verb.POST, path, postData, asyncRequestData));

					string result = await asyncRequestData.GetResponseAsync(30000, ct);

					stopwatch.Stop();
					LogResponse(requestId, result, stopwatch.Elapsed);

					return result;
				}
			}
			finally
			{
				commandService.Stop();
				sendLock.Release();
			}
		}

		public Task<string> SendPostCommandAsync(string path, string query, byte[] postData, string contentType, CancellationToken ct = default(CancellationToken))
		{
			throw new NotImplementedException("Binary POST is not supported for Driver Commands");
		}

		public Task<string> SendCustomCommandAsync(string path, string query, string postData, string method, string contentType = null, CancellationToken ct = default(CancellationToken))
		{
			throw new NotImplementedException("Custom commands is not supported for Driver Commands");
		}

		public void HandleResponse(Response response)
		{
			var driverCommandAsyncRequest = (AsyncRequestData)response.UserData;

			driverCommandAsyncRequest.SetResponse(response);
		}

		private void LogResponse(int requestId, string response, TimeSpan duration)
		{
			if (!LoggingEnabled)
			{
				return;
			}

			if (string.IsNullOrEmpty(response))
			{
				response = "<empty>";
			}
			else
			{
				if (response.Length > LoggingMaxResponseLength)
				{
					response = response.Substring(0, LoggingMaxResponseLength);
					response += "... [truncated]";
				}

				response = Regex.Replace(response, @"\s+", " ");
			}

			Log.Debug($"[{requestId}]Response({duration.TotalMilliseconds:0}ms): {response}");
		}
	}
}
