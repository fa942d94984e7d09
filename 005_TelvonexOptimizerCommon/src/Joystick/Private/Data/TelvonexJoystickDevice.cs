namespace Telvonex.OptimizerCommon.Joystick.Private.Data
{
	using SharpDX.DirectInput;

	/// <summary>
	/// Contains information about a joystick device
	/// </summary>
	internal class TelvonexJoystickDevice
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TelvonexJoystickDevice"/> class.
		/// </summary>
		/// <param name="device">The joystick device</param>
		/// <param name="state">The state of the joystick device</param>
		public TelvonexJoystickDevice(Joystick device, TelvonexJoystickState state)
		{
			JoystickDevice = device;
			JoystickState = state;
		}

		/// <summary>
		/// Gets or sets the raw joystick device
		/// </summary>
		public Joystick JoystickDevice { get; set; }

		/// <summary>
		/// Gets or sets the state of the joystick device
		/// </summary>
		public TelvonexJoystickState JoystickState { get; set; }
	}
}
