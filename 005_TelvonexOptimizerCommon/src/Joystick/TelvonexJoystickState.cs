namespace Telvonex.OptimizerCommon.Joystick
{
	/// <summary>
	/// Contains information about the state of the JogWheel
	/// </summary>
	public class TelvonexJoystickState
	{
		private const int MaxNbrOfSupportedButtons = 12;
		private readonly bool[] buttons = new bool[MaxNbrOfSupportedButtons];
		private readonly bool[] buttonDowns = new bool[MaxNbrOfSupportedButtons];
		private readonly bool[] buttonUps = new bool[MaxNbrOfSupportedButtons];

		/// <summary>
		/// Gets or sets X value
		/// </summary>
		public int X { get; set; }

		/// <summary>
		/// Gets or sets Y value
		/// </summary>
		public int Y { get; set; }

		/// <summary>
		/// Gets or sets Z value
		/// </summary>
		public int Z { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the joystick was moved.
		/// Detects if the joystick state is different from zero.
		/// </summary>
		public bool IsMoveDetected { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the joystick was zoomed.
		/// Detects if the joystick state is different from zero.
		/// </summary>
		public bool IsZoomDetected { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the joystick button was pressed
		/// </summary>
		public bool IsButtonDownDetected { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the joystick button was released
		/// </summary>
		public bool IsButtonUpDetected { get; set; }

		/// <summary>
		/// Gets the index of the first button set to true
		/// </summary>
		public int ButtonDownIndex
		{
			get
			{
				for (var i = 0; i <= buttonDowns.Length - 1; i++)
				{
					if (buttonDowns[i])
					{
						return i;
					}
				}

				return -1;
			}
		}

		/// <summary>
		/// Get all the Button states
		/// </summary>
		/// <returns>All the buttons</returns>
		public bool[] GetButtons()
		{
			return buttons;
		}

		/// <summary>
		/// Set a button to pressed or released.
		/// The button pressed has priority since if multiple buttons are pressed we can't handle this
		/// </summary>
		/// <param name="index">The index of the button</param>
		/// <param name="pressed">Is the button pressed or not</param>
		public void SetButton(int index, bool pressed)
		{
			if (index < MaxNbrOfSupportedButtons)
			{
				buttons[index] = pressed;
			}
		}

		/// <summary>
		/// Get all the Button down states
		/// </summary>
		/// <returns>All buttons</returns>
		public bool[] GetButtonDowns()
		{
			return buttonDowns;
		}

		/// <summary>
		/// Get all the Button up states
		/// </summary>
		/// <returns>All buttons</returns>
		public bool[] GetButtonUps()
		{
			return buttonUps;
		}

		/// <summary>
		/// Set a button to be down which means that the buttons went from released to pressed
		/// </summary>
		/// <param name="index">Set button to down for this index</param>
		public void SetButtonDown(int index)
		{
			if (index < MaxNbrOfSupportedButtons)
			{
				buttonDowns[index] = true;
				IsButtonDownDetected = true;
			}
		}

		/// <summary>
		/// Set a button to be up which means that the buttons went from pressed to released
		/// </summary>
		/// <param name="index">Set button to up for this index</param>
		public void SetButtonUp(int index)
		{
			if (index < MaxNbrOfSupportedButtons)
			{
				buttonUps[index] = true;
				IsButtonUpDetected = true;
			}
		}

		/// <summary>
		/// Checks if the button for the specified index is pressed or not
		/// </summary>
		/// <param name="index">The index of the button to check</param>
		/// <returns>Returns true if the button with the specified index is pressed</returns>
		public bool IsButtonPressed(int index)
		{
			return index < MaxNbrOfSupportedButtons && buttons[index];
		}
	}
}
