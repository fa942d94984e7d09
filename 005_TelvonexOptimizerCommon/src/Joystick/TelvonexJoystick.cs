/*
 * Polls every attached DirectInput game controller on a background worker and turns raw readings
 * into filtered move, zoom and button events. JoystickStart finds and acquires the devices against
 * the parent window handle, then starts the worker. The worker polls each device every 30 ms and
 * reports it through ProgressChanged, where ProcessJoystickState reads the current state, runs it
 * through FilterInput and raises the events. The device table is shared by the worker and the
 * progress handler, and enumeration and removal are guarded by JoystickDevicesLock. A failed poll
 * drops that device, raises JoystickError and starts a new device search.
 */
namespace Telvonex.OptimizerCommon.Joystick
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Threading;
	using Telvonex.LoggerRegistryConfig;
	using Telvonex.OptimizerCommon.Joystick.Private.Data;
	using Client.Application.Hotkey;
	using SharpDX.DirectInput;
	using VideoOS.Platform.UI;
	using Window = System.Windows.Window;

	/// <summary>
	/// Polls the attached joysticks and raises events when their state changes
	/// </summary>
	[Localizable(false)]
	public static class TelvonexJoystick
	{
		/// <summary>
		/// This axis range is applied to every axis, so raw X, Y and Z readings span -1000..1000
		/// before filtering.
		/// </summary>
		private const int MaxValue = 1000;
		private const int MinValue = -1000;
		private const int JoystickStatusCheckInterval = 30;
		/// <summary>
		/// Devices whose instance name starts with this get the Telvonex dead zone, threshold and
		/// overlap; all other devices get the Public values.
		/// </summary>
		private const string TelvonexJoystickName = "TELVONEX";
		/// <summary>
		/// Devices whose instance name contains this are skipped during the search and never
		/// polled.
		/// </summary>
		private const string TelvonexJogDial = "TELVONEX T8313";
		private const int TelvonexThreshold = 5;
		private const int TelvonexOverlap = 10;
		/// <summary>
		/// Dead zone, threshold and overlap are measured in axis units of the ±1000 range;
		/// FilterDeadZone, FilterThreshold and FilterJitter show how each one is used.
		/// </summary>
		private const int TelvonexDeadZone = 50;
		private const int PublicDeadZone = 250;
		private const int PublicThreshold = 10;
		private const int PublicOverlap = 50;
		/// <summary>
		/// Entries are keyed by the wrapper's GetHashCode. The table is read by the worker and the
		/// progress handler, and changed by the search, by poll failures and by Dispose.
		/// </summary>
		private static readonly ConcurrentDictionary<int, TelvonexJoystickDevice> JoystickDevices = new ConcurrentDictionary<int, TelvonexJoystickDevice>();
		/// <summary>
		/// Holds one last-movement sign (-1, 0 or 1) per axis, indexed by TelvonexIndex, for
		/// FilterJitter; it is shared by all devices.
		/// </summary>
		private static readonly int[] Directions = new int[Enum.GetNames(typeof(TelvonexIndex)).Length];
		/// <summary>
		/// Kept so that a device search after a poll failure can reuse the window handle; a null
		/// argument to JoystickStart leaves the earlier window in place.
		/// </summary>
		private static Window mainWindow;
		private static BackgroundWorker joystickPollWorker;
		private static readonly object JoystickDevicesLock = new object();

		private enum TelvonexIndex
		{
			TelvonexX = 0,
			TelvonexY = 1,
			TelvonexZ = 2,
		}

		/// <summary>
		/// Occurs if when there is a movement of the joystick state
		/// </summary>
		public static event EventHandler<JoystickEventArgs> JoystickMove;

		/// <summary>
		/// Occurs if a joystick button has been pressed
		/// </summary>
		public static event EventHandler<JoystickEventArgs> JoystickButtonDown;

		/// <summary>
		/// Occurs if a joystick button has been released
		/// </summary>
		public static event EventHandler<JoystickEventArgs> JoystickButtonUp;

		/// <summary>
		/// Occurs if an error has occurred in the joystick polling thread
		/// </summary>
		public static event EventHandler JoystickError;

		/// <summary>
		/// Start of the thread polling which will handle the joystick device
		/// </summary>
		/// <param name="parentWindow">The main window</param>
		public static void JoystickStart(Window parentWindow)
		{
			Log.Info("JoystickStart");

			if (parentWindow != null)
			{
				mainWindow = parentWindow;
			}

			// Devices are found and acquired before the worker is created, so the first poll pass
			// already has devices to read.
			InitiateJoystick(parentWindow);

			joystickPollWorker = new BackgroundWorker();
			joystickPollWorker.DoWork += JoystickPollThread;
			// ProgressChanged runs ProcessJoystickState on the context that called RunWorkerAsync,
			// so events are raised there rather than on the polling thread.
			joystickPollWorker.ProgressChanged += ProcessJoystickState;
			joystickPollWorker.WorkerReportsProgress = true;
			joystickPollWorker.WorkerSupportsCancellation = true;

			Log.Info($"Joystick dead zone: {TelvonexDeadZone}");

			if (!joystickPollWorker.IsBusy)
			{
				Log.Info("Background worker started");
				joystickPollWorker.RunWorkerAsync();
			}
		}

		/// <summary>
		/// Stop the joystick polling worker thread
		/// </summary>
		public static void JoystickStop()
		{
			Log.Info("JoystickStop");

			if (joystickPollWorker == null)
			{
				return;
			}

			// Once the handlers are detached, reports still queued by the worker no longer reach
			// ProcessJoystickState. The polling loop itself ends only when it sees
			// CancellationPending after its next sleep.
			joystickPollWorker.DoWork -= JoystickPollThread;
			joystickPollWorker.ProgressChanged -= ProcessJoystickState;

			try
			{
				Dispose();
			}
			catch (System.IO.FileNotFoundException ex)
			{
				Log.Error("File not found {0}", ex);
			}

			Log.Info("Background worker stopped");
			joystickPollWorker?.CancelAsync();
		}

		/// <summary>
		/// Checks if an TelvonexJoystickDevice exists
		/// </summary>
		/// <returns> Returns if a TelvonexJoystickDevice exists. </returns>
		public static bool IsDeviceAttached()
		{
			// True only when at least one tracked device reports the DirectInput type Joystick;
			// other game controllers don't count, and the result is false after Dispose empties
			// the table.
			return GetDevice(DeviceType.Joystick) != null;
		}

		private static void InitiateJoystick(Window parentWindow)
		{
			Log.Info("InitiateJoystick");

			try
			{
				JoystickSearch(parentWindow);
			}
			catch (System.IO.FileNotFoundException ex)
			{
				Log.Error("File not found {0}", ex);
			}
		}

		private static void JoystickSearch(Window parentWindow)
		{
			Log.Info("JoystickSearch");

			if (parentWindow == null)
			{
				Log.Error("Parent window is null");
				return;
			}

			// Current devices are released and dropped first, so a repeated search replaces the
			// table instead of adding to it.
			Dispose();

			var directInput = new DirectInput();

			IList<DeviceInstance> devices;

			try
			{
				devices = directInput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly);
			}
			catch (AccessViolationException ex)
			{
				Log.Info($"Unable to retrieve devices {ex}");
				return;
			}

			// With no attached game controllers the table stays empty, and the worker polls
			// nothing until another search runs.
			if (devices.Count <= 0)
			{
				return;
			}

			Log.Info("Devices found");

			var mainWindowHandle = new System.Windows.Interop.WindowInteropHelper(parentWindow).Handle;

			foreach (var deviceInstance in devices)
			{
				if (!deviceInstance.InstanceName.Contains(TelvonexJogDial))
				{
					Log.Info("Joystick {0} found", deviceInstance.InstanceName);

					var device = new Joystick(directInput, deviceInstance.InstanceGuid);

					// NonExclusive | Background
					device.SetCooperativeLevel(mainWindowHandle, CooperativeLevel.NonExclusive | CooperativeLevel.Background);

					foreach (var deviceObject in device.GetObjects())
					{
						if (HasPropertyOf(deviceObject, DeviceObjectTypeFlags.Axis))
						{
							// Every axis object is set to -1000..1000 so that all devices report
							// in the units the filters expect.
							device.GetObjectPropertiesById(deviceObject.ObjectId).Range = new InputRange(MinValue, MaxValue);
						}
					}

					// The device must be acquired before Poll and GetCurrentState can read it.
					device.Acquire();
					var telvonexJoystick = new TelvonexJoystickDevice(device, new TelvonexJoystickState());

					JoystickDevices.TryAdd(telvonexJoystick.GetHashCode(), telvonexJoystick);
				}
			}
		}

		private static bool HasPropertyOf(DeviceObjectInstance deviceObject, DeviceObjectTypeFlags flags)
		{
			return (deviceObject.ObjectId.Flags & flags) != 0;
		}

		// is called with in BackGroundWorker thread.
		private static void JoystickPollThread(object sender, DoWorkEventArgs eventArgs)
		{
			// Failing devices are collected here and removed after the pass, because the table is
			// being enumerated while polling.
			var joystickToRemove = new ConcurrentDictionary<int, TelvonexJoystickDevice>();

			while (true)
			{
				joystickToRemove.Clear();

				lock (JoystickDevicesLock)
				{
					foreach (var telvonexJoystickDevice in JoystickDevices.Values)
					{
						try
						{
							telvonexJoystickDevice.JoystickDevice.Poll();
							// The wrapper travels as UserState, and ProcessJoystickState reads and
							// stores its filtered state.
							joystickPollWorker.ReportProgress(0, telvonexJoystickDevice);
						}
						catch (SharpDX.SharpDXException e)
						{
							joystickToRemove.TryAdd(telvonexJoystickDevice.GetHashCode(), telvonexJoystickDevice);
							Log.Info("Joystick poll failed {0}", e);
							// A report without UserState tells ProcessJoystickState to raise
							// JoystickError and search for devices again.
							joystickPollWorker.ReportProgress(0);
						}
						catch (NullReferenceException e)
						{
							joystickToRemove.TryAdd(telvonexJoystickDevice.GetHashCode(), telvonexJoystickDevice);
							Log.Info("Joystick error {0}", e);
							joystickPollWorker.ReportProgress(0);
						}
					}
				}

				// The sleep sets the poll rate. Cancellation is only checked after it, so stopping
				// can take one interval plus one poll pass.
				Thread.Sleep(JoystickStatusCheckInterval);

				if (joystickPollWorker.CancellationPending)
				{
					eventArgs.Cancel = true;
					return;
				}

				lock (JoystickDevicesLock)
				{
					// Removal happens under the lock so it can't overlap with Dispose enumerating
					// the same table.
					foreach (var pair in joystickToRemove)
					{
						pair.Value.JoystickDevice.Dispose();
						JoystickDevices.TryRemove(pair.Key, out _);
					}
				}
			}
		}

		private static void Dispose()
		{
			Log.Info("Dispose");

			lock (JoystickDevicesLock)
			{
				foreach (var value in JoystickDevices)
				{
					// A ConcurrentDictionary allows removal during enumeration, and Clear then
					// drops any entry the enumeration did not visit.
					if (JoystickDevices.TryRemove(value.Key, out var telvonexJoystickDevice))
					{
						telvonexJoystickDevice.JoystickDevice.Dispose();
					}
				}

				JoystickDevices.Clear();
			}
		}

		private static void ProcessJoystickState(object sender, ProgressChangedEventArgs eventArgs)
		{
			if (eventArgs.UserState != null)
			{
				var telvonexJoystickDevice = (TelvonexJoystickDevice)eventArgs.UserState;

				try
				{
					// In rare cases, the joystick device is disconnected at this point. It's a problem in SharpDx library.
					if (telvonexJoystickDevice == null || telvonexJoystickDevice.JoystickDevice?.Information?.InstanceName == null)
					{
						SendJoystickErrorEvent(sender);
						return;
					}

					// Ordinal StartsWith is case-sensitive, so only names beginning exactly with
					// TELVONEX get the Telvonex filter settings.
					var isTelvonexJoystick = telvonexJoystickDevice.JoystickDevice.Information.InstanceName.StartsWith(TelvonexJoystickName, StringComparison.Ordinal);

					// FilterInput returns a new state each time, so the detected flags and edge
					// arrays on the stored state describe only this poll.
					telvonexJoystickDevice.JoystickState = FilterInput(telvonexJoystickDevice.JoystickState, telvonexJoystickDevice.JoystickDevice.GetCurrentState(), isTelvonexJoystick);
				}
				catch (SharpDX.SharpDXException e)
				{
					Log.Info("Joystick error {0}", e);
					SendJoystickErrorEvent(sender);
				}
				catch (NullReferenceException e)
				{
					Log.Info("Joystick error {0}", e);
					SendJoystickErrorEvent(sender);
				}

				// Move and zoom share one event; subscribers read X, Y and Z from the state to
				// tell them apart.
				if (telvonexJoystickDevice.JoystickState.IsMoveDetected || telvonexJoystickDevice.JoystickState.IsZoomDetected)
				{
					SendJoystickMoveEvent(sender, telvonexJoystickDevice.JoystickState);
				}

				if (telvonexJoystickDevice.JoystickState.IsButtonDownDetected)
				{
					SendJoystickButtonDownEvent(sender, telvonexJoystickDevice.JoystickState);
				}

				if (telvonexJoystickDevice.JoystickState.IsButtonUpDetected)
				{
					SendJoystickButtonUpEvent(sender, telvonexJoystickDevice.JoystickState);
				}
			}
			else
			{
				SendJoystickErrorEvent(sender);
				// Rebuilds the table from the stored window; JoystickSearch first disposes every
				// current device, including ones that still work.
				InitiateJoystick(mainWindow);
			}
		}

		private static void SendJoystickMoveEvent(object sender, TelvonexJoystickState telvonexJoystickState)
		{
			JoystickMove?.Invoke(sender, new JoystickEventArgs(telvonexJoystickState));
		}

		private static void SendJoystickButtonDownEvent(object sender, TelvonexJoystickState telvonexJoystickState)
		{
			JoystickButtonDown?.Invoke(sender, new JoystickEventArgs(telvonexJoystickState));
		}

		private static void SendJoystickButtonUpEvent(object sender, TelvonexJoystickState telvonexJoystickState)
		{
			JoystickButtonUp?.Invoke(sender, new JoystickEventArgs(telvonexJoystickState));
		}

		private static void SendJoystickErrorEvent(object sender)
		{
			JoystickError?.Invoke(sender, EventArgs.Empty);
		}

		private static TelvonexJoystickDevice GetDevice(DeviceType deviceType)
		{
			// Returns null when no device matches, because the default pair's Value is null.
			return JoystickDevices.FirstOrDefault(joystickDevice => joystickDevice.Value.JoystickDevice.Information.Type == deviceType).Value;
		}

		[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1119:StatementMustNotUseUnnecessaryParenthesis", Justification = "Parenthesis needed for parameter to be passed as reference")]
		[SuppressMessage("StyleCop.CSharp.Spacing", "SA1008:OpeningParenthesisMustBeSpacedCorrectly", Justification = "Conflicts with Telvonex.Analyzers rule")]
		private static TelvonexJoystickState FilterInput(TelvonexJoystickState joystickState, JoystickState deviceState, bool isTelvonexJoystick)
		{
			// The Public settings are the default, and devices named TELVONEX use a smaller dead
			// zone, threshold and overlap.
			var deadZone = PublicDeadZone;
			var threshold = PublicThreshold;
			var overlap = PublicOverlap;

			if (isTelvonexJoystick)
			{
				deadZone = TelvonexDeadZone;
				threshold = TelvonexThreshold;
				overlap = TelvonexOverlap;
			}

			// Flags and button arrays start false, so only the changes found in this call set
			// them.
			var filterdJoystickState = new TelvonexJoystickState // Default state is all zeros.
			{
				X = deviceState.X,
				Y = deviceState.Y,
				Z = deviceState.Z,
			};
			// The larger magnitude of Z and RotationZ becomes the zoom value; for example, Z 100
			// and RotationZ -400 give -400.
			if (Math.Abs(deviceState.Z) < Math.Abs(deviceState.RotationZ))
			{
				filterdJoystickState.Z = deviceState.RotationZ;
			}

			// Filter Deadzone.
			filterdJoystickState.X = FilterDeadZone(filterdJoystickState.X, deadZone);
			filterdJoystickState.Y = FilterDeadZone(filterdJoystickState.Y, deadZone);
			filterdJoystickState.Z = FilterDeadZone(filterdJoystickState.Z, deadZone);

			// Filter Threshold.
			filterdJoystickState.X = FilterThreshold(filterdJoystickState.X, joystickState.X, threshold);
			filterdJoystickState.Y = FilterThreshold(filterdJoystickState.Y, joystickState.Y, threshold);
			filterdJoystickState.Z = FilterThreshold(filterdJoystickState.Z, joystickState.Z, threshold);

			// Filter Jitter.
			filterdJoystickState.X = FilterJitter(filterdJoystickState.X, joystickState.X, ref Directions[0], overlap);
			filterdJoystickState.Y = FilterJitter(filterdJoystickState.Y, joystickState.Y, ref Directions[1], overlap);
			filterdJoystickState.Z = FilterJitter(filterdJoystickState.Z, joystickState.Z, ref Directions[2], overlap);

			// The comparison is against the previous filtered state, so a return to 0 also counts
			// as movement and tells listeners that the stick has stopped.
			if (filterdJoystickState.X != joystickState.X || filterdJoystickState.Y != joystickState.Y)
			{
				filterdJoystickState.IsMoveDetected = true;
			}

			if (filterdJoystickState.Z != joystickState.Z)
			{
				filterdJoystickState.IsZoomDetected = true;
			}

			var deviceButtons = deviceState.Buttons;
			var filterdJoystickButtons = joystickState.GetButtons();

			// Only the first 12 buttons are tracked. A press is a down edge when the button was
			// released in the previous state, and a release is an up edge when it was pressed.
			for (var button = 0; button < filterdJoystickState.GetButtons().Length; button++)
			{
				if (deviceButtons[button])
				{
					filterdJoystickState.SetButton(button, true);

					if (!filterdJoystickButtons[button])
					{
						filterdJoystickState.SetButtonDown(button);
					}
				}
				else
				{
					filterdJoystickState.SetButton(button, false);

					if (filterdJoystickButtons[button])
					{
						filterdJoystickState.SetButtonUp(button);
					}
				}
			}

			return filterdJoystickState;
		}

		/// <summary>
		/// Values inside the zone become 0, and larger ones are shifted toward 0 by the zone size,
		/// so output starts from 0 at the zone edge. With a zone of 250, 600 gives 350, -300 gives
		/// -50 and 200 gives 0.
		/// </summary>
		private static int FilterDeadZone(int value, int deadZone)
		{
			var newValue = value;
			if (Math.Abs(newValue) <= deadZone)
			{
				newValue = 0;
			}
			else if (newValue < -deadZone)
			{
				newValue += deadZone;
			}
			else
			{
				newValue -= deadZone;
			}

			return newValue;
		}

		/// <summary>
		/// Changes of at most the threshold from the previous value are dropped, but 0 always
		/// passes so a released stick is never held. With a threshold of 10 and an old value of
		/// 340, 347 gives 340 while 352 passes.
		/// </summary>
		private static int FilterThreshold(int value, int oldValue, int threshold)
		{
			var newValue = value;
			if (value != 0 && Math.Abs(newValue - oldValue) <= threshold)
			{
				newValue = oldValue;
			}

			return newValue;
		}

		/// <summary>
		/// Stops the value from stepping back slightly against the last movement direction. With
		/// direction 1, old 300 and overlap 50, a new 280 returns 300, while 200 returns 200 and
		/// flips the direction to -1.
		/// </summary>
		private static int FilterJitter(int value, int oldValue, ref int direction, int overlap)
		{
			var newValue = value;
			if (newValue == 0)
			{
				// Resting at 0 clears the direction, so the next move sets it afresh.
				direction = 0;
				return newValue;
			}

			var delta = newValue - oldValue;
			if (direction == 0 && delta != 0)
			{
				// delta / |delta| gives the sign of the change, -1 or 1.
				direction = delta / Math.Abs(delta);
				return newValue;
			}

			// A change in the current direction, or no change, passes through as it is.
			if ((delta * direction) >= 0)
			{
				return newValue;
			}

			if (Math.Abs(delta) <= overlap)
			{
				newValue = oldValue;
			}
			else
			{
				direction = delta / Math.Abs(delta);
			}

			return newValue;
		}
	}
}
