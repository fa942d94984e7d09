/*
 * A contract for sending GET, POST and custom-method commands to a device, where each call returns
 * the reply as a string. Capabilities is a flag set whose members line up with the optional parts
 * of the overloads: a content type, binary post data and a custom method.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.OptimizerCommon.Network
{
	public interface IDeviceDriver
	{
		bool LoggingEnabled { get; set; }

		int LoggingMaxResponseLength { get; set; }

		DeviceDriverCapability Capabilities { get; }

		Task<string> SendGetCommandAsync(string path, string query, CancellationToken ct = default);
		Task<string> SendPostCommandAsync(string path, string postData, CancellationToken ct = default);
		Task<string> SendPostCommandAsync(string path, string query, byte[] postData, string contentType = null, CancellationToken ct = default);
		Task<string> SendCustomCommandAsync(string path, string query, string postData, string method, string contentType = null, CancellationToken ct = default);
	}

	/// <summary>
	/// Powers of two, so a driver that reports all three capabilities has the value 1 + 2 + 4 = 7.
	/// </summary>
	[Flags]
	public enum DeviceDriverCapability
	{
		None = 0,
		ContentType = 1,
		BinaryPost = 2,
		CustomMethod = 4
	}
}
