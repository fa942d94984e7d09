namespace Telvonex.OptimizerCommon.DriverCommands
{
	using VideoOS.Platform;

	/// <summary>
	/// Encapsulates request info and handler.
	/// </summary>
	public class CommandContext
	{
		public CommandContext(FQID cameraId, ISendDriverCommands handler, string requestInfo, object userData)
		{
			CameraId = cameraId;
			Handler = handler;
			RequestInfo = requestInfo;
			UserData = userData;
		}

		/// <summary>
		/// Gets the cameraId used for binding drive command requests with responses.
		/// </summary>
		public FQID CameraId { get; private set; }

		/// <summary>
		/// Gets handler that will be notified when async repsonse is received.
		/// </summary>
		public ISendDriverCommands Handler { get; private set; }

		public string RequestInfo { get; private set; }

		/// <summary>
		/// Gets user-defined state that will be returned from this method.
		/// </summary>
		public object UserData { get; private set; }
	}
}
