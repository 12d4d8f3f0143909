/*
 * Script identifiers for screens, refresh rates, audio and graphics hardware, each taking a
 * 1-based index: negative gives empty, 0 gives the count, and N gives the Nth entry or empty past
 * the end. Screen asks the display adapters through EnumDisplayDevices; the rest read
 * System.Windows.Forms.Screen or the lists in Utils.Sysinfo.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Scripting.Classes
{
	internal static class Sysinfo
	{
		/// <summary>
		/// For each device attached to the desktop, a second call with its DeviceName refills d,
		/// and DeviceString is returned when the device index equals i - 1. The index counts every
		/// enumerated device, attached or not. When nothing matches or enumeration throws, index 1
		/// yields "Unknown" and others empty.
		/// </summary>
		internal static string Screen(List<string> parameters)
		{
			var i = parameters[0].ToInt(-1);
			if (i < 0)
				return string.Empty;
			if (i == 0)
				return System.Windows.Forms.Screen.AllScreens.Length.ToString();
			var d = new NativeMethods.DISPLAY_DEVICE {cb = Marshal.SizeOf(typeof(NativeMethods.DISPLAY_DEVICE))};
			try
			{
				for (uint id = 0; NativeMethods.EnumDisplayDevices(null, id, ref d, 0); id++)
				{
					if ((d.StateFlags & NativeMethods.DisplayDeviceStateFlags.AttachedToDesktop) == NativeMethods.DisplayDeviceStateFlags.AttachedToDesktop)
					{
						// cb is reset to the structure size before each call, because
						// EnumDisplayDevices requires the caller to set it.
						d.cb = Marshal.SizeOf(typeof(NativeMethods.DISPLAY_DEVICE));
						NativeMethods.EnumDisplayDevices(d.DeviceName, 0, ref d, 0);
						if (id == i - 1)
							return d.DeviceString;
					}
					d.cb = Marshal.SizeOf(typeof(NativeMethods.DISPLAY_DEVICE));
				}
			}
			catch { /* ignored */ }
			return i == 1 ? "Unknown" : string.Empty;
		}

		internal static string ScreenW(List<string> parameters)
		{
			var i = parameters[0].ToInt(-1);
			if (i < 0)
				return string.Empty;
			if (i == 0)
				return System.Windows.Forms.Screen.AllScreens.Length.ToString();
			// i < Length + 1 means i <= Length; with two screens, 2 reads AllScreens[1] and 3
			// returns empty.
			return i < System.Windows.Forms.Screen.AllScreens.Length + 1 ? System.Windows.Forms.Screen.AllScreens[i - 1].Bounds.Width.ToString() : string.Empty;
		}

		internal static string ScreenH(List<string> parameters)
		{
			var i = parameters[0].ToInt(-1);
			if (i < 0)
				return string.Empty;
			if (i == 0)
				return System.Windows.Forms.Screen.AllScreens.Length.ToString();
			return i < System.Windows.Forms.Screen.AllScreens.Length + 1 ? System.Windows.Forms.Screen.AllScreens[i - 1].Bounds.Height.ToString() : string.Empty;
		}

		internal static string ScreenB(List<string> parameters)
		{
			var i = parameters[0].ToInt(-1);
			if (i < 0)
				return string.Empty;
			if (i == 0)
				return System.Windows.Forms.Screen.AllScreens.Length.ToString();
			return i < System.Windows.Forms.Screen.AllScreens.Length + 1 ? System.Windows.Forms.Screen.AllScreens[i - 1].BitsPerPixel.ToString() : string.Empty;
		}

		internal static string ScreenHz(List<string> parameters)
		{
			var i = parameters[0].ToInt(-1);
			if (i < 0)
				return string.Empty;
			// The count here comes from RefreshRate, not from AllScreens, so it can differ from
			// the other screen identifiers.
			if (i == 0)
				return Utils.Sysinfo.RefreshRate.Count.ToString();
			return i < Utils.Sysinfo.RefreshRate.Count + 1 ? Utils.Sysinfo.RefreshRate[i - 1] : string.Empty;
		}

		#region / Sub Methods

		internal static string Audio(List<string> parameters)
		{
			var i = parameters[0].ToInt(-1);
			if (i < 0)
				return string.Empty;
			if (i == 0)
				return Utils.Sysinfo.AudioCards.Count.ToString();
			return i < Utils.Sysinfo.AudioCards.Count + 1 ? Utils.Sysinfo.AudioCards[i - 1] : string.Empty;
		}

		internal static string Gfx(List<string> parameters)
		{
			var i = parameters[0].ToInt(-1);
			if (i < 0)
				return string.Empty;
			if (i == 0)
				return Utils.Sysinfo.GfxCards.Count.ToString();
			return i < Utils.Sysinfo.GfxCards.Count + 1 ? Utils.Sysinfo.GfxCards[i - 1] : string.Empty;
		}

		internal static string GfxRam(List<string> parameters)
		{
			var i = parameters[0].ToInt(-1);
			if (i < 0)
				return string.Empty;
			if (i == 0)
				return Utils.Sysinfo.GfxMem.Count.ToString();
			return i < Utils.Sysinfo.GfxMem.Count + 1 ? Utils.Sysinfo.GfxMem[i - 1] : string.Empty;
		}

		#endregion
	}
}
