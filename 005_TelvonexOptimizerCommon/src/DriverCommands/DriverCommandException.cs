namespace Telvonex.OptimizerCommon.DriverCommands
{
	using System;
	using System.ComponentModel;
	using System.Runtime.Serialization;
	using System.Security.Permissions;

	/// <summary>
	/// Exception thrown when the driver-command request fails.
	/// </summary>
	[Serializable]
	[Localizable(false)]
	public class DriverCommandException : OptimizerCommon.Network.DeviceDriverException
	{
		public DriverCommandException()
		{
		}

		public DriverCommandException(string message, ResponseStatus responseStatus)
			: base(message)
		{
			ResponseStatus = responseStatus;
		}

		protected DriverCommandException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			ResponseStatus = (ResponseStatus)info.GetValue(nameof(ResponseStatus), typeof(ResponseStatus));
		}

		/// <summary>
		/// The response status.
		/// </summary>
		public ResponseStatus ResponseStatus { get; private set; }

		/// <summary>
		/// Serialize data about the exception being thrown for use in deserialization.
		/// </summary>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
			{
				throw new ArgumentNullException(nameof(info));
			}

			info.AddValue(nameof(ResponseStatus), ResponseStatus);
			base.GetObjectData(info, context);
		}
	}
}
