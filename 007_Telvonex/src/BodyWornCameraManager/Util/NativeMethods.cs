/*
 * Exposes the user32 function that releases an unmanaged icon handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Telvonex.BodyWornCameraManager.Util
{
	internal class NativeMethods
	{
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool DestroyIcon(IntPtr handle);
	}
}
