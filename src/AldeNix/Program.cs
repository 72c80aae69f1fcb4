/*
 * Starts the installer: it keeps the launch arguments for a later game start, then either runs the
 * uninstall flow and exits, or opens the main window.
 */
using System;
using System.Windows.Forms;
using BrisaVo;

namespace AldeNix
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			// 启动参数在启动游戏时原样传给游戏
			GameConfig.CommandLineArgs = args;
			Application.EnableVisualStyles();
			// Both calls have to come before the first window is created.
			Application.SetCompatibleTextRenderingDefault(false);
			// uninstall.exe 旁的 uninstall.config 为 Mode=Uninstall 时执行卸载，而不打开安装器
			string installPath = Uninstaller.ReadInstallPath();
			if (installPath != null)
			{
				// Main returns right after the uninstall, so no installer window opens in
				// uninstall mode.
				Uninstaller.Run(installPath, args);
				return;
			}
			Application.Run(new MainForm());
		}
	}
}
