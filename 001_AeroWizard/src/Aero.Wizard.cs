#define TRACE

namespace Aero.Wizard
{
	using System.Drawing.Text;
	using System.Windows.Forms;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.ComponentModel.Design;
	using System.ComponentModel;

	/// <summary>
	/// UAC Helper Class
	/// </summary>
	[SuppressMessage("Microsoft.Interoperability", "CA1405:ComVisibleTypeBaseTypesShouldBeComVisible")]
	public static class UACHelperExtension
	{
		/// <summary>
		/// Attempts to restart the specified window elevated.
		/// </summary>
		/// <param name="Window">The window.</param>
		/// <param name="Arguments">Command Line Arguments</param>
		/// <returns></returns>
		public static bool RestartElevated(this Form Window, string Arguments)
		{
			Trace.WriteLine("RestartElevated: " + Arguments);
			Process startInfo = new Process();
			// The "runas" verb raises the elevation prompt, and it needs UseShellExecute, which is
			// true by default here.
			startInfo.StartInfo.Verb = "runas";
			startInfo.StartInfo.FileName = Application.ExecutablePath;
			startInfo.StartInfo.Arguments = Arguments;
			try
			{
				Trace.WriteLine("Closing...");
				startInfo.Start();
				startInfo.Dispose();
				// The window closes only after Start returns, so a refused prompt leaves it open.
				Window.Close();
			}
			catch (Win32Exception)
			{
				Trace.WriteLine("RestartElevated: Cancelled");
				// Any Win32Exception is reported as cancelled, including a declined prompt or a
				// missing file.
				return true;
			}
			// False means the elevated process started and the window was asked to close.
			return false;
		}

		/// <summary>
		/// Attempts to restart the specified window elevated.
		/// </summary>
		/// <param name="Window">The window.</param>
		/// <param name="Path">The executable path.</param>
		/// <param name="Arguments">Command Line Arguments</param>
		/// <returns></returns>
		public static bool RestartElevated(this Form Window, string Path, string Arguments)
		{
			Process startInfo = new Process();
			startInfo.StartInfo.Verb = "runas";
			startInfo.StartInfo.FileName = Path;
			startInfo.StartInfo.Arguments = Arguments;
			try
			{
				startInfo.Start();
				startInfo.Dispose();
				Window.Close();
			}
			catch (Win32Exception)
			{
				return true;
			}
			return false;
		}
	}
}
