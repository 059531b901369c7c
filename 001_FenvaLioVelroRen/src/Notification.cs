// Notification: draws the operator's attention to a window (user32 FlashWindow).
using System;
using System.Runtime.InteropServices;

namespace FenvaLio.VelroRen
{
	public static class Notification
	{
		[DllImport("user32.dll")]
		private static extern bool FlashWindow(IntPtr hWnd, bool bInvert);

		/// <summary>Flashes the window's caption and taskbar button once (bInvert false restores it).</summary>
		public static void FlashWindowOnce(IntPtr hWnd, bool bInvert)
		{
			FlashWindow(hWnd, bInvert);
		}
	}
}
