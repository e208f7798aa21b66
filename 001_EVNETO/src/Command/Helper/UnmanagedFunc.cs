/*
 * Gathers Windows message numbers, result-type codes and native entry points so managed code can
 * call into the host application. acedInvoke and acedPostCommand bind to exports of the host's
 * native core library, and acedPostCommand passes the command string straight to the 64-bit
 * binding.
 */
using Valrolio.Quavirel.ApplicationServices.Core;
using System;
using System.Runtime.InteropServices;

namespace EVNETO.Command.Helper
{
	public class UnmanagedFunc
	{
		public const int WM_MOUSEMOVE = 512;
		public const int WM_LBUTTONDOWN = 513;
		public const int WM_LBUTTONUP = 514;
		public const int WM_PARENTNOTIFY = 528;

		//http://www.pinvoke.net/
		public static readonly int RTREAL = 5001;
		public static readonly int RTSHORT = 5003;
		public static readonly int RTSTR = 5005;
		public static readonly int RTENAME = 5006;
		public static readonly int RTPOINT = 5002;
		public static readonly int RTPICKS = 5007;
		public static readonly int RT3DPOINT = 5009;
		public static readonly int RTLB = 5016;
		public static readonly int RTLE = 5017;

		/// <summary>
		/// Two escape characters.
		/// </summary>
		public static readonly string CANCELCMD = "\u001B\u001B";

		public struct POINT
		{
			public int x;
			public int y;
		}

		/// <summary>
		/// The point is converted in place from screen coordinates to the client coordinates of
		/// hwnd, which is why it is passed by ref.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "ScreenToClient")]
		public static extern bool ScreenToClient(IntPtr hwnd, ref POINT lpPoint);

		[DllImport("gccore.dll", CharSet = CharSet.Unicode, EntryPoint = "?gcedInvoke@@YAHPEBUresbuf@@PEAPEAU1@@Z")]
		public static extern int acedInvoke(IntPtr request, ref IntPtr answer);

		[DllImport("gccore.dll", CharSet = CharSet.Unicode, EntryPoint = "?gcedPostCommand@@YA_NPEB_W@Z")]
		private static extern bool acedPostCommand64(string cmd);

		private static bool is64bits
		{
			get { return Application.GetSystemVariable("PLATFORM").ToString().IndexOf("64") > 0; }
		}

		/// <summary>
		/// The command string is forwarded unchanged, whatever the platform.
		/// </summary>
		public static bool acedPostCommand(string cmd)
		{
			return acedPostCommand64(cmd);
		}
	}
}
