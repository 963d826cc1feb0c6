/*
 * Sends a text message to another top-level window through WM_COPYDATA. Each public method builds
 * the text, either a string-table entry alone or a table prefix followed by the caller's value,
 * and hands it to Send. Send walks the top-level windows with bzm as the callback; bzm records the
 * first match in mTargetWindow and stops the walk. Send returns false when no window matched,
 * otherwise whatever SendMessage reports.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
namespace Configuration2
{
	internal sealed partial class WindowMessageSender
	{
		/// <summary>
		/// Written by the bzm callback during EnumWindows and read by Send afterwards. Send resets
		/// it to zero first so that a window found by an earlier call is not reused.
		/// </summary>
		private IntPtr mTargetWindow=IntPtr.Zero;

		public bool SendDefault()
		{
			return Send(Resources2.StringTable.adu(42807));
		}

		public bool SendVariantOne(string value)
		{
			return Send(Resources2.StringTable.adu(42832)+value);
		}

		public bool SendVariantTwo(string value)
		{
			return Send(Resources2.StringTable.adu(42845)+value);
		}

		public bool SendVariantThree(string value)
		{
			return Send(Resources2.StringTable.adu(42866)+value);
		}

		private bool Send(string message)
		{
			mTargetWindow=IntPtr.Zero;
			NativeMethods.EnumWindows(new NativeMethods.WindowEnumProc(bzm), 0);
			if (mTargetWindow!=IntPtr.Zero)
			{
				char[] array=message.ToCharArray();
				NativeMethods.CopyDataStruct lParam=default(NativeMethods.CopyDataStruct);
				lParam.dwData=IntPtr.Zero;
				// Byte count at two per UTF-16 char, so a 5-char message gives 10. No terminating
				// null is copied, so the receiver depends on cbData for the length.
				lParam.cbData=array.Length*2;
				lParam.lpData=Marshal.AllocHGlobal(lParam.cbData);
				Marshal.Copy(array, 0, lParam.lpData, array.Length);
				// Message 74 is WM_COPYDATA. SendMessage waits until the target has handled it, so
				// the buffer is freed only after the receiver returns.
				bool result=NativeMethods.SendMessage(mTargetWindow, 74, IntPtr.Zero, ref lParam);
				Marshal.FreeHGlobal(lParam.lpData);
				return result;
			}
			return false;
		}

		/// <summary>
		/// Called for each top-level window: the first whose title begins with the program's
		/// title is the target, and the enumeration stops there.
		/// </summary>
		private bool bzm(IntPtr hwnd, int lparam)
		{
			StringBuilder text = new StringBuilder(256);
			NativeMethods.GetWindowText(hwnd, text, text.Capacity);
			if (text.ToString().StartsWith(Localizer.Localize(Resources2.StringTable.GetString(9073))))
			{
				mTargetWindow = hwnd;
				return false;
			}
			return true;
		}

		private sealed class NativeMethods
		{
			[DllImport("user32.dll", EntryPoint="EnumWindows")]
			public static extern int EnumWindows(WindowEnumProc callback, int lParam);

			[DllImport("user32.dll", EntryPoint="GetWindowText")]
			public static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

			[DllImport("user32.dll", EntryPoint="SendMessage")]
			public static extern bool SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref CopyDataStruct lParam);

			private NativeMethods()
			{
			}

			public delegate bool WindowEnumProc(IntPtr hwnd, int lparam);

			[StructLayout(LayoutKind.Sequential)]
			public struct CopyDataStruct
			{
				public IntPtr dwData;

				public int cbData;

				public IntPtr lpData;
			}
		}
	}
}
