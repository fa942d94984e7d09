namespace Client.Application.Hotkey
{
  using Telvonex.OptimizerCommon.Joystick;
  using System;

  /// <summary>
  /// Event arguments for Joystick event.
  /// </summary>
  public class JoystickEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="JoystickEventArgs"/> class.
    /// </summary>
    /// <param name="state">Joytick State.</param>
    public JoystickEventArgs(TelvonexJoystickState state)
    {
      State = state;
    }

    /// <summary>
    /// Gets Current Joystick State.
    /// </summary>
    public TelvonexJoystickState State { get; }

    /// <summary>
    /// Gets or sets a value indicating whether we should override default cursor operation.
    /// </summary>
    /// <remarks>set to false for default behavior.</remarks>
    public bool OverrideCursorMovement { get; set; }
  }
}
