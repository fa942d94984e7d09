/*
 * Turns a response that arrives through a callback into an awaitable result. A sender awaits
 * GetResponseAsync while another thread hands the response to SetResponse, and both meet on one
 * auto-reset event. Cancellation and Dispose also set that event, so the waiter wakes early with a
 * cancellation or an empty string instead of waiting out the timeout.
 */
namespace Telvonex.OptimizerCommon.DriverCommands
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Threading;
	using System.Threading.Tasks;

	[Localizable(false)]
	internal class AsyncRequestData : IDisposable
	{
		private readonly AutoResetEvent responseEvent = new AutoResetEvent(false);

		private CancellationTokenRegistration cancellationTokenRegistration;
		private bool isDisposing;

		private Response response;

		public void Dispose()
		{
			isDisposing = true;
			cancellationTokenRegistration.Dispose();
			responseEvent.Set();
			responseEvent.Dispose();
		}

		public void SetResponse(Response response)
		{
			// Once Dispose has started, the event may already be disposed, so an
			// ObjectDisposedException from a late Set is swallowed.
			if (!isDisposing)
			{
				try
				{
					this.response = response;
					responseEvent.Set();
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}

		[SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1137:ElementsMustHaveTheSameIndentationWithBraces", Justification = "Code isn't supposed to be readable as we don't support changing the code.")]
		public async Task<string> GetResponseAsync(int timeout = 30000, CancellationToken ct = default(CancellationToken))
		{
			cancellationTokenRegistration = ct.Register(() =>
			{
				OnCancel();
			});

			// The blocking WaitOne runs on a thread-pool thread.
			return await Task.Run(() =>
			{
				if (responseEvent.WaitOne(timeout))
				{
					ct.ThrowIfCancellationRequested();

					// A wake caused by Dispose yields an empty string rather than any stored
					// response.
					if (isDisposing)
					{
						return string.Empty;
					}

					if (response == null)
					{
						Tracker.Instance.TrackError("Response NULL (AsyncRequestData)");
						return string.Empty;
					}

					if (response.IsError)
					{
						throw new DriverCommandException(response.Message, response.Status);
					}

					return response.Message;
				}
				else
				{
					// WaitOne returned false: no response, cancel or dispose arrived within
					// timeout milliseconds (30000 by default).
					throw new DriverCommandException("Timeout when sending command", ResponseStatus.Timeout);
				}
			});
		}

		public void OnCancel()
		{
			try
			{
				if (!isDisposing)
				{
					responseEvent.Set();
				}
			}
			catch (ObjectDisposedException)
			{
			}
		}
	}
}
