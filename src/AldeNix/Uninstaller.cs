/*
 * Decides whether this copy of the program acts as an uninstaller, and carries out the uninstall.
 * ReadInstallPath parses the key=value config beside the running assembly. Program.Main calls it
 * first and, when it returns a path, passes that path and the command-line arguments to Run. Run
 * gathers the install folder and the per-user data folder and asks for confirmation unless /S is
 * given. It then removes the registry entry, deletes two desktop shortcuts and the folders one at
 * a time, and reports the outcome in a message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using BrisaVo;
using ZalviNo;

namespace AldeNix
{
	/// <summary>
	/// 卸载模式：安装目录中的 uninstall.exe 是安装器的副本，由旁边的 uninstall.config 决定执行卸载
	/// </summary>
	static class Uninstaller
	{
		/// <summary>
		/// 读取运行中程序旁边的 uninstall.config
		/// </summary>
		/// <returns>Mode=Uninstall 时返回其中的 InstallPath，否则返回 null</returns>
		public static string ReadInstallPath()
		{
			string configPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "uninstall.config");
			if (!File.Exists(configPath))
			{
				return null;
			}
			Dictionary<string, string> config = new Dictionary<string, string>();
			foreach (string line in File.ReadAllLines(configPath))
			{
				// The line is split at the first '=', so a value may itself contain '='. Lines
				// with no '=' or starting with '=' are skipped, and a repeated key keeps its last
				// value.
				int index = line.IndexOf('=');
				if (index > 0)
				{
					config[line.Substring(0, index)] = line.Substring(index + 1);
				}
			}
			string mode;
			string installPath;
			// Both keys must be present and the Mode match is case-sensitive, so Mode=uninstall
			// returns null.
			if (config.TryGetValue("Mode", out mode) && mode == "Uninstall" && config.TryGetValue("InstallPath", out installPath))
			{
				return installPath;
			}
			return null;
		}

		/// <summary>
		/// 删除注册表项、桌面快捷方式、安装目录和保存路径与版本号的目录；参数含 /S 时不询问也不提示结果
		/// </summary>
		public static void Run(string installPath, string[] args)
		{
			bool silent = Array.IndexOf(args, "/S") >= 0;
			List<string> folders = new List<string> { installPath };
			string appDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + GameConfig.company + GameConfig.gameCode;
			// When the install path is the data folder itself, it is listed only once and is not
			// deleted twice.
			if (!appDirectory.Equals(installPath, StringComparison.OrdinalIgnoreCase))
			{
				folders.Add(appDirectory);
			}
			if (!silent && MessageBox.Show(Localization.Text("uninstall_content_tips") + "\n" + string.Join("\n", folders), Localization.Text("uninstall_title"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
			{
				return;
			}
			try
			{
				// complete starts from the registry result and becomes false on any failed
				// deletion. It only decides which final message is shown.
				bool complete = RegistryManager.RemoveInstallInfoFromRegistry();
				// 与 uninstall.bat 删除的快捷方式相同
				string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\";
				List<string> paths = new List<string> { desktop + GameConfig.gameCode + ".lnk", desktop + GameConfig.company + GameConfig.gameCode + ".lnk" };
				paths.AddRange(folders);
				foreach (string path in paths)
				{
					try
					{
						if (Directory.Exists(path))
						{
							Directory.Delete(path, true);
						}
						else
						{
							// File.Delete does not throw for a missing file, so an absent shortcut
							// does not count as a failure.
							File.Delete(path);
						}
					}
					catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
					{
						// 例如文件正被使用，需要用户手动删除
						RalvilorLogger.LogException("删除失败: " + path, ex);
						complete = false;
					}
				}
				if (silent)
				{
					return;
				}
				if (complete)
				{
					MessageBox.Show(Localization.Text("uninstall_finish_title"), Localization.Text("uninstall_success_title"), MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
				{
					MessageBox.Show(Localization.Text("uninstall_warnning_tips"), Localization.Text("uninstall_warnning_title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			catch (Exception ex)
			{
				// This outer catch handles failures outside the per-path catch, for example one
				// thrown by the registry call.
				RalvilorLogger.LogException("卸载失败", ex);
				if (!silent)
				{
					MessageBox.Show(Localization.Text("uninstall_error_tips") + ex.Message, Localization.Text("uninstall_error_title"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}
	}
}
