/*
 * Downloads a game archive, unpacks it into an install folder and launches the game. On first
 * show, `RequestConfig` fetches installer settings for the configured region, channel and
 * language. These settings supply the archive URL, version, executable name, background and text
 * colour. Depending on the cached version, it then offers Start Game or downloads straight away.
 * `DownloadFile` streams the zip to disk, resuming from a partial file where possible, and hands
 * it to `ExtractFile`. `ExtractFile` clears the install folder, unpacks on a worker thread,
 * creates a shortcut, writes the version file, an uninstaller and registry entries, and deletes
 * the zip. The folder under ApplicationData named company plus game code holds the Version.txt and
 * Path.txt files shared by these steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrisaVo;
using ZalviNo;
using IWshRuntimeLibrary;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AldeNix
{
	public class MainForm : Form
	{
		[DllImport("kernel32.dll")]
		public static extern bool AllocConsole();

		[DllImport("kernel32.dll")]
		private static extern bool FreeConsole();

		/// <summary>
		/// Sets the default install folder under roaming ApplicationData and the zip folder under
		/// local Temp. It then builds the controls and fills their localized text. A console window
		/// is attached only while this constructor runs.
		/// </summary>
		public MainForm()
		{
			RalvilorLogger.ClearLog();
			AllocConsole();
			// The same company-plus-gameCode folder also holds the Version.txt and Path.txt files.
			// When the user keeps the default, game files and those two files therefore share one
			// directory.
			this.appDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + GameConfig.company + GameConfig.gameCode;
			this.tempDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Temp";
			this.InitializeComponent();
			this.installPath.Text = this.appDirectory;
			this.fileSizeLabel.Text = Localization.Text("file_size");
			this.statusLabel.Text = Localization.Text("downloading");
			// 初始化语言按钮文本
			this.UpdateLanguageButtonText();
			// 订阅语言变化事件
			GameConfig.LanguageChanged += OnLanguageChanged;
			this.speedTitleLabel.Text = Localization.Text("speed");
			this.browseButton.Text = Localization.Text("browse");
			this.startDownloadButton.Text = Localization.Text("start_download");
			this.startGameButton.Text = Localization.Text("start_game");
			this.startGameButton.Hide();
			this.tipsLabel.Hide();
			// The language picker is only reachable in debug builds of the configuration.
			if (GameConfig.debug)
			{
				this.languageButton.Show();
			}
			else
			{
				this.languageButton.Hide();
			}
			this.Text = Localization.Text("page_title");
			this.versionLabel.Text = "v" + GameConfig.installerVersion;
			this.versionLabel.BringToFront();
			FreeConsole();
		}

		private void MainForm_Load(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Unsubscribes first so the static event no longer references this form. It then releases
		/// the zip handle and ends the whole process, which also stops any running download loop or
		/// extraction task.
		/// </summary>
		private void MainForm_Closing(object sender, CancelEventArgs e)
		{
			// 移除语言变化事件订阅
			GameConfig.LanguageChanged -= OnLanguageChanged;
			if (this.downloadFileStream != null)
			{
				this.downloadFileStream.Close();
			}
			Process.GetCurrentProcess().Kill();
		}

		/// <summary>
		/// The current text box value is committed before the dialog opens, so cancelling still
		/// leaves `tempDirectory` pointing at the install folder.
		/// </summary>
		private void browseButton_Click(object sender, EventArgs e)
		{
			this.appDirectory = this.installPath.Text;
			this.tempDirectory = this.appDirectory;
			if (this.folderBrowserDialog.ShowDialog() == DialogResult.OK)
			{
				string selectedPath = this.folderBrowserDialog.SelectedPath;
				string folderName = Path.GetFileName(selectedPath);
				// The chosen folder gets the company-plus-gameCode subfolder appended unless it is
				// already named that. For example, picking D:\Games yields D:\Games\ followed by
				// that name, while picking that folder itself leaves the path unchanged.
				if (folderName == null || !folderName.Equals(GameConfig.company + GameConfig.gameCode))
				{
					selectedPath = selectedPath + "\\" + GameConfig.company + GameConfig.gameCode;
				}
				if (!this.ValidateInstallPath(selectedPath))
				{
					return;
				}
				this.appDirectory = selectedPath;
				this.tempDirectory = this.appDirectory;
				this.installPath.Text = this.appDirectory;
			}
		}

		/// <summary>
		/// Rejects paths longer than 150 characters or containing any listed character, with the
		/// same message for both cases. A path of exactly 150 characters passes.
		/// </summary>
		private bool ValidateInstallPath(string path)
		{
			char[] invalidChars = new char[]
			{
				'+', '%', '#', '@', '!', '`', '~', '$', '^', '=',
				'{', '}', '[', ']', '|', ';', '\'', '"', '<', '>', ','
			};
			if (path.Length > 150)
			{
				MessageBox.Show(Localization.Text("path_invalid"), Localization.Text("path_error_title"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			foreach (char c in invalidChars)
			{
				if (path.Contains(c.ToString()))
				{
					MessageBox.Show(Localization.Text("path_invalid"), Localization.Text("path_error_title"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return false;
				}
			}
			return true;
		}

		private void startDownloadButton_Click(object sender, EventArgs e)
		{
			// This is always the default roaming folder, not the chosen install path, because the
			// version and path files are kept there.
			string dataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + GameConfig.company + GameConfig.gameCode;
			// 版本号文件在下面删除的目录中，先读出
			string cachedVersion = this.ReadGameVersion();
			// Deleting the folder also removes the previous game files whenever the install path
			// is the default one.
			if (Directory.Exists(dataDirectory))
			{
				Directory.Delete(dataDirectory, true);
			}
			Directory.CreateDirectory(dataDirectory);
			// Path.txt records the chosen install folder. `RequestConfig` reads it on the next
			// start to find an existing install in a custom location.
			FileStream fileStream = new FileStream(dataDirectory + "\\" + GameConfig.company + GameConfig.gameCode + "Path.txt", FileMode.Create, FileAccess.Write);
			StreamWriter streamWriter = new StreamWriter(fileStream);
			streamWriter.Write(this.appDirectory);
			streamWriter.Flush();
			streamWriter.Close();
			fileStream.Close();
			this.progress.Show();
			this.fileSizeLabel.Show();
			this.percentLabel.Show();
			this.speedLabel.Show();
			this.statusLabel.Show();
			this.speedTitleLabel.Show();
			this.tipsLabel.Text = Localization.Text("extract_tips");
			this.tipsLabel.Show();
			this.browseButton.Enabled = false;
			this.startDownloadButton.Enabled = false;
			// A custom install folder that did not exist yet is created here so the zip can be
			// written into it.
			if (!Directory.Exists(this.appDirectory))
			{
				Directory.CreateDirectory(this.appDirectory);
			}
			// A warning is shown only when an earlier version was recorded and it differs from the
			// server version. A first install, with an empty cached version, goes straight to the
			// download.
			if (!cachedVersion.Equals(this.gameVersion) && !cachedVersion.Equals(""))
			{
				MessageBox.Show(Localization.Text("sure_kill_game"));
			}
			this.DownloadFile(this.exeDownloadUrl, this.tempDirectory + "\\" + GameConfig.company + GameConfig.gameCode + ".zip", this.progress, this.fileSizeLabel, this.percentLabel, this.speedLabel);
		}

		private void startGameButton_Click(object sender, EventArgs e)
		{
			// Launch helpers log and rethrow their failures, so the catch below handles both the
			// missing-executable case and a failed start with the same message.
			try
			{
				string appExePath = this.FindAppExe(this.appDirectory);
				if (appExePath == null)
				{
					MessageBox.Show(Localization.Text("start_game_fail"));
				}
				else
				{
					// 检查是否是Google Play渠道
					if (GameConfig.pcchannel == InstallChannel.googlepc)
					{
						// 通过deeplink启动游戏
						this.LaunchGooglePlayDeeplink();
					}
					else
					{
						// 直接启动exe文件，支持传递命令行参数
						this.LaunchGameDirectly(appExePath);
					}
					// The installer quits only after a launch attempt that did not throw.
					Application.Exit();
				}
			}
			catch (Exception ex)
			{
				RalvilorLogger.LogException("启动游戏失败", ex);
				MessageBox.Show(Localization.Text("start_game_fail"));
			}
		}

		/// <summary>
		/// Fetches the installer settings and sets up the UI from them. When `redownload` is true
		/// and the install path is fixed, it also starts the download unless a matching version is
		/// already installed.
		/// </summary>
		public void RequestConfig(bool redownload)
		{
			// TW and any language not listed below fall back to zh-TW.
			string languageCode = "zh-TW";
			switch (GameConfig.language)
			{
				case Language.CN:
					languageCode = "zh-CN";
					break;
				case Language.KR:
					languageCode = "ko-KR";
					break;
				case Language.EN:
					languageCode = "en-US";
					break;
			}
			string keyName = "";
			// Any other channel leaves `keyName` empty, and the request is still sent with an
			// empty key list.
			switch (GameConfig.pcchannel)
			{
				case InstallChannel.pc:
					keyName = "pcInstaller";
					break;
				case InstallChannel.googlepc:
					keyName = "GooglePCInstaller";
					break;
			}
			// Only the query part is built here. Each region prefixes its own host, and the gl
			// region always asks for en-US whatever the language setting.
			string url = "getAppInfo?keyNames=" + keyName + "&gameCode=" + GameConfig.gameCode;
			switch (GameConfig.region)
			{
				case InstallRegion.tw:
					url = string.Concat(new string[]
					{
						"https://config-tw.example/",
						url,
						"&language=",
						languageCode
					});
					break;
				case InstallRegion.ae:
					url = string.Concat(new string[]
					{
						"https://config-ae.example/",
						url,
						"&language=",
						languageCode
					});
					break;
				case InstallRegion.kr:
					url = string.Concat(new string[]
					{
						"https://config-kr.example/",
						url,
						"&language=",
						languageCode
					});
					break;
				case InstallRegion.cn:
					url = string.Concat(new string[]
					{
						"https://config-cn.example/",
						url,
						"&language=",
						languageCode
					});
					break;
				case InstallRegion.gl:
					url = "https://config-gl.example/" + url + "&language=en-US";
					break;
			}
			// 设置了配置服务器地址时，用它代替区域的地址
			string configBaseUrl = ZalviNo.Properties.Settings.Default.ConfigBaseUrl;
			if (!string.IsNullOrEmpty(configBaseUrl))
			{
				url = configBaseUrl + url.Substring(url.IndexOf("getAppInfo"));
			}
			// This enables every protocol version up to TLS 1.2 for all later web requests in the
			// process, including the archive download.
			ServicePointManager.SecurityProtocol = (SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12);
			try
			{
				HttpWebRequest httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
				httpWebRequest.Method = "GET";
				HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
				Stream responseStream = httpWebResponse.GetResponseStream();
				StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8);
				string json = streamReader.ReadToEnd();
				streamReader.Close();
				httpWebResponse.Close();
				JObject reply = JObject.Parse(json);
				// A reply without a code, or with a code other than e1000, leaves the fields null
				// and the UI unchanged, with no message shown.
				if (!reply.ContainsKey("code"))
				{
					// 配置获取失败，静默退出
				}
				else
				{
					string code = reply["code"].ToString();
					if (code.Equals("e1000"))
					{
						// The data and installer objects are re-parsed from their string form. A
						// string-valued field holding JSON text and a nested object both parse the
						// same way.
						JObject data = JObject.Parse(reply["data"].ToString());

						JObject installerConfig = null;
						// If the data has neither key, `installerConfig` stays null and the next
						// line throws. The catch then shows the init failure message.
						if (data.ContainsKey("pcInstaller"))
						{
							installerConfig = JObject.Parse(data["pcInstaller"].ToString());
						}
						else if (data.ContainsKey("GooglePCInstaller"))
						{
							installerConfig = JObject.Parse(data["GooglePCInstaller"].ToString());
						}
						this.backgroundImageUrl = installerConfig["backgroundImageUrl"].ToString();
						this.backgroundBox.ImageLocation = this.backgroundImageUrl;
						this.exeDownloadUrl = installerConfig["gameZipUrl"].ToString();
						this.gameVersion = installerConfig["gameVersion"].ToString();
						this.exeFileName = installerConfig["exeFileName"].ToString();
						// The executable name is also pushed into GameConfig for other parts of
						// the program to use.
						GameConfig.SetExeFileName(this.exeFileName);
						string textColorType = installerConfig["textColorType"].ToString();
						// Missing keys, or a value that cannot convert to bool, throw and end in
						// the init failure message.
						bool isCustomInstallPath = (bool)installerConfig["isCustomInstallPath"];
						if (textColorType.Equals("light"))
						{
							this.fileSizeLabel.ForeColor = Color.LightGray;
							this.percentLabel.ForeColor = Color.LightGray;
							this.speedLabel.ForeColor = Color.LightGray;
							this.statusLabel.ForeColor = Color.LightGray;
							this.speedTitleLabel.ForeColor = Color.LightGray;
							this.tipsLabel.ForeColor = Color.LightGray;
						}
						// A fixed install path hides all path controls, so the download is driven
						// by this method alone.
						if (!isCustomInstallPath)
						{
							this.installPath.Hide();
							this.browseButton.Hide();
							this.startDownloadButton.Hide();
							if (redownload)
							{
								string cachedVersion = this.ReadGameVersion();
								if (Directory.Exists(this.appDirectory))
								{
									string appExePath = this.FindAppExe(this.appDirectory);
									// Skips the download only when the executable is found and the
									// server version equals Version.txt exactly, including any
									// trailing newline.
									if (appExePath != null && this.gameVersion.Equals(cachedVersion))
									{
										this.progress.Hide();
										this.fileSizeLabel.Hide();
										this.percentLabel.Hide();
										this.speedLabel.Hide();
										this.statusLabel.Hide();
										this.speedTitleLabel.Hide();
										this.startGameButton.Show();
										this.startGameButton.Enabled = true;
										this.startGameButton.Text = Localization.Text("start_game");
										return;
									}
								}
								// Otherwise the archive is downloaded immediately, after a warning
								// when an older recorded version exists.
								if (!this.gameVersion.Equals(cachedVersion) && !cachedVersion.Equals(""))
								{
									MessageBox.Show(Localization.Text("sure_kill_game"));
								}
								this.DownloadFile(this.exeDownloadUrl, this.tempDirectory + "\\" + GameConfig.company + GameConfig.gameCode + ".zip", this.progress, this.fileSizeLabel, this.percentLabel, this.speedLabel);
							}
						}
						else
						{
							// For a custom path, progress widgets stay hidden until the user
							// presses the download button.
							this.progress.Hide();
							this.fileSizeLabel.Hide();
							this.percentLabel.Hide();
							this.speedLabel.Hide();
							this.statusLabel.Hide();
							this.speedTitleLabel.Hide();
							// A missing Path.txt means no earlier install, so the default folder
							// and the download button remain.
							string pathFile = string.Concat(new string[]
							{
						Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
						"\\",
						GameConfig.company,
						GameConfig.gameCode,
						"\\",
						GameConfig.company,
						GameConfig.gameCode,
						"Path.txt"
							});
							if (File.Exists(pathFile))
							{
								FileStream fileStream = new FileStream(pathFile, FileMode.Open, FileAccess.Read);
								StreamReader pathReader = new StreamReader(fileStream);
								string savedPath = pathReader.ReadToEnd();
								pathReader.Close();
								fileStream.Close();
								// The saved path becomes both the install and the zip folder,
								// matching what a browse would set.
								if (!savedPath.Equals(this.appDirectory))
								{
									this.appDirectory = savedPath;
									this.tempDirectory = savedPath;
									this.installPath.Text = this.appDirectory;
								}
								string appExePath = this.FindAppExe(savedPath);
								string cachedVersion = this.ReadGameVersion();
								// When the executable is found and the versions match, the path
								// controls are hidden and Start Game is offered instead.
								if (appExePath != null && this.gameVersion.Equals(cachedVersion))
								{
									this.installPath.Hide();
									this.browseButton.Hide();
									this.startDownloadButton.Hide();
									this.startGameButton.Show();
									this.startGameButton.Enabled = true;
									this.startGameButton.Text = Localization.Text("start_game");
								}
								// This also triggers when no version was recorded, so the download
								// button reads as an update even on a fresh Path.txt.
								if (!this.gameVersion.Equals(cachedVersion))
								{
									this.startDownloadButton.Text = Localization.Text("start_update");
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any network, parsing or missing-key failure lands here and leaves the form
				// without a download URL.
				MessageBox.Show(Localization.Text("init_fail"));
				RalvilorLogger.LogException("获取配置文件失败，", ex);
			}
		}

		/// <summary>
		/// Downloads URL into filename, resuming from any bytes already in the file. Progress is
		/// reported through the given controls, and `ExtractFile` is called once the transfer ends
		/// or the file turns out to be complete.
		/// </summary>
		public void DownloadFile(string URL, string filename, ProgressBar prog, Label totalSize, Label currentPercent, Label downloadSpeed)
		{
			long existingLength = 0L;
			FileStream fileStream;
			if (File.Exists(filename))
			{
				// An existing file is opened for writing and positioned at its end, so new bytes
				// append to the partial download.
				fileStream = File.OpenWrite(filename);
				existingLength = fileStream.Length;
				fileStream.Seek(existingLength, SeekOrigin.Current);
			}
			else
			{
				fileStream = new FileStream(filename, FileMode.Create);
				existingLength = 0L;
			}
			// The open stream is kept in a field so the closing handler can release it
			// mid-download.
			this.downloadFileStream = fileStream;
			float percent = 0f;
			long downloadedBytes = 0L;
			HttpWebResponse httpWebResponse = null;
			try
			{
				RalvilorLogger.Log("开始下载文件: " + URL, "INFO");
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(URL);
				if (existingLength > 0L)
				{
					// A probe request asks for the range starting one byte before the local
					// length. For a complete 5000-byte file this asks for byte 4999 onward and the
					// body is exactly 1 byte.
					httpWebRequest.AddRange(existingLength - 1L);
					RalvilorLogger.Log("启用断点续传，从位置: " + existingLength.ToString(), "INFO");
				}
				httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
				bool acceptRanges = this.IsAcceptRanges(httpWebResponse);
				RalvilorLogger.Log("文件支持断点续传: " + acceptRanges, "INFO");
				// A one-byte body means nothing remains. The file is closed and execution skips to
				// extraction below without downloading anything.
				if (httpWebResponse.ContentLength == 1L)
				{
					httpWebResponse.Close();
					fileStream.Close();
					this.downloadFileStream = null;
				}
				else
				{
					// The probe response is discarded, and a second request asks for the range
					// starting at the local length, the bytes not yet on disk.
					httpWebResponse.Close();
					httpWebRequest = (HttpWebRequest)WebRequest.Create(URL);
					httpWebRequest.AddRange(existingLength);
					FileInfo fileInfo = new FileInfo(filename);
					downloadedBytes = fileInfo.Length;
					httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
					// A 200 answer instead of 206 carries the whole file, so the local copy is
					// truncated and counting restarts at zero.
					if (httpWebResponse.StatusCode != HttpStatusCode.PartialContent)
					{
						// 服务器忽略了 Range，返回的是整个文件，从头写入
						fileStream.SetLength(0L);
						downloadedBytes = 0L;
					}
					// Remaining body length plus bytes already on disk gives the full size. With
					// 100,000,000 on disk and 150,000,000 remaining, totalBytes is 250,000,000.
					long totalBytes = httpWebResponse.ContentLength + downloadedBytes;
					if (prog != null)
					{
						// The progress bar counts in thousands of bytes to stay within int range:
						// 250,000,000 bytes gives a maximum of 250000.
						prog.Maximum = (int)(totalBytes / 1000L);
					}
					// The size label uses 1024-based megabytes with integer division: 250,000,000
					// bytes shows as 238MB.
					totalSize.Text = Localization.Text("file_size") + " " + (totalBytes / 1024L / 1024L).ToString() + "MB";
					Stream responseStream = httpWebResponse.GetResponseStream();
					byte[] buffer = new byte[1024];
					int bytesRead = responseStream.Read(buffer, 0, buffer.Length);
					long receivedBytes = bytesRead;
					// `receivedBytes` counts only this session's bytes, so resumed data does not
					// inflate the speed figure.
					TimeSpan lastTime = new TimeSpan(DateTime.Now.Ticks);
					int seconds = 0;
					while (bytesRead > 0)
					{
						downloadedBytes += bytesRead;
						// DoEvents keeps the form responsive because this loop runs on the UI
						// thread. It also lets other button and close events run between reads.
						Application.DoEvents();
						fileStream.Write(buffer, 0, bytesRead);
						if (prog != null)
						{
							prog.Value = (int)(downloadedBytes / 1000L);
						}
						bytesRead = responseStream.Read(buffer, 0, buffer.Length);
						receivedBytes += bytesRead;
						// Percent covers resumed plus new bytes: 125,000,000 of 250,000,000 shows
						// 50.00%.
						percent = (float)((double)downloadedBytes / totalBytes) * 100f;
						currentPercent.Text = percent.ToString("f2") + "%";
						TimeSpan now = new TimeSpan(DateTime.Now.Ticks);
						TimeSpan elapsed = now.Subtract(lastTime).Duration();
						// `seconds` grows by one per check that finds at least a second passed.
						// Speed is the session average, so 30 MB after three such ticks shows
						// 10.00 M/s.
						if (elapsed.TotalSeconds >= 1.0)
						{
							seconds++;
							lastTime = now;
							downloadSpeed.Text = (receivedBytes / 1024.0 / 1024.0 / seconds).ToString("f2") + " M/s";
						}
						Application.DoEvents();
					}
					fileStream.Close();
					responseStream.Close();
					this.downloadFileStream = null;
				}
			}
			catch (Exception ex)
			{
				// On failure the partial file is kept on disk, so the next attempt can resume from
				// it. The download button is restored for that retry.
				if (httpWebResponse != null)
				{
					httpWebResponse.Close();
				}
				fileStream.Close();
				this.downloadFileStream = null;
				RalvilorLogger.LogException("文件下载失败，", ex);
				MessageBox.Show(Localization.Text("download_fail"));
				this.startDownloadButton.Show();
				this.startDownloadButton.Enabled = true;
				prog.Hide();
				totalSize.Hide();
				this.percentLabel.Hide();
				this.statusLabel.Hide();
				this.speedTitleLabel.Hide();
				downloadSpeed.Hide();
				return;
			}
			// Reached both after a full transfer and after the complete-file probe. Start Game
			// stays disabled until extraction finishes.
			this.statusLabel.Text = Localization.Text("download_finish");
			this.startGameButton.Text = Localization.Text("extracting");
			this.startGameButton.Show();
			this.startGameButton.Enabled = false;
			this.percentLabel.Text = "100%";
			prog.Maximum = 100;
			prog.Value = 100;
			this.tipsLabel.Hide();
			this.ExtractFile(filename, this.appDirectory);
		}

		/// <summary>
		/// Empties the install folder except the zip, Version.txt and Path.txt, then unpacks the
		/// archive on a worker thread. Finishing steps are marshalled back to the UI thread.
		/// </summary>
		public void ExtractFile(string tempZipPath, string roamingAppDirectory)
		{
			try
			{
				RalvilorLogger.Log("开始解压文件: " + tempZipPath, "INFO");
				
				// 确保目标目录存在
				if (!Directory.Exists(roamingAppDirectory))
				{
					Directory.CreateDirectory(roamingAppDirectory);
					RalvilorLogger.Log("创建解压目标目录: " + roamingAppDirectory, "INFO");
				}
				
				// The target directory is created before this check, so a null path still leaves
				// an empty folder behind.
				if (tempZipPath == null)
				{
					RalvilorLogger.Log("解压失败：压缩包路径为空", "ERROR");
					MessageBox.Show(Localization.Text("extract_fail"));
					this.startGameButton.Hide();
					this.startDownloadButton.Show();
					return;
				}
				
				// 清理旧文件
				string zipFileName = GameConfig.company + GameConfig.gameCode + ".zip";
				string versionFileName = GameConfig.company + GameConfig.gameCode + "Version.txt";
				string pathFileName = GameConfig.company + GameConfig.gameCode + "Path.txt";
				DirectoryInfo directoryInfo = new DirectoryInfo(roamingAppDirectory);
				// The zip, version and path files are spared because the zip folder and the
				// roaming data folder can both equal the install folder. Deleting them here would
				// remove the archive being extracted.
				foreach (FileInfo fileInfo in directoryInfo.GetFiles())
				{
					if (!fileInfo.Name.Equals(zipFileName) && !fileInfo.Name.Equals(versionFileName) && !fileInfo.Name.Equals(pathFileName))
					{
						File.Delete(fileInfo.FullName);
						RalvilorLogger.Log("删除旧文件: " + fileInfo.FullName, "INFO");
					}
				}
				// Every subdirectory is removed, which wipes the previous game entirely before
				// unpacking.
				foreach (DirectoryInfo subDirectory in directoryInfo.GetDirectories())
				{
					Directory.Delete(subDirectory.FullName, true);
					RalvilorLogger.Log("删除旧目录: " + subDirectory.FullName, "INFO");
				}
				
				// 更新UI状态
				this.statusLabel.Text = Localization.Text("extracting");
				this.percentLabel.Text = "0%";
				this.progress.Value = 0;
				this.fileSizeLabel.Hide();
				this.speedLabel.Hide();
				this.speedTitleLabel.Hide();
				
				// 使用 System.IO.Compression.ZipArchive 进行解压，实现异步操作和进度显示
				Task.Run(() =>
				{
					// This body runs on a thread-pool thread, so every control update inside it
					// goes through Invoke.
					try
					{
						RalvilorLogger.Log("开始异步解压操作，带进度显示...", "INFO");
						using (ZipArchive archive = ZipFile.OpenRead(tempZipPath))
						{
							int totalEntries = archive.Entries.Count;
							int extractedEntries = 0;
							
							RalvilorLogger.Log($"ZIP文件包含 {totalEntries} 个条目", "INFO");
							
							// A trailing separator on the prefix ensures that a sibling folder
							// such as Game2 does not pass a prefix test against Game.
							string baseFullPath = Path.GetFullPath(roamingAppDirectory);
							string basePrefix = baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseFullPath : baseFullPath + Path.DirectorySeparatorChar;
							
							foreach (ZipArchiveEntry entry in archive.Entries)
							{
								extractedEntries++;
								
								// 更新进度
								float currentPercent = ((float)extractedEntries / totalEntries) * 100;
								// Invoke blocks the worker until the UI thread applies each
								// entry's progress. A 200-entry archive advances the bar by 0.5
								// per entry.
								this.Invoke(new Action(() =>
								{
									this.progress.Value = (int)currentPercent;
									this.percentLabel.Text = currentPercent.ToString("f2") + "%";
								}));
								
								// 提取文件或创建目录
								string destinationPath = Path.GetFullPath(Path.Combine(baseFullPath, entry.FullName));
								// Entries resolving outside the target folder, for example through
								// .. segments, abort the whole extraction into the catch below.
								// Only the folder itself and paths beneath it are allowed.
								if (!destinationPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase)
									&& !destinationPath.TrimEnd(Path.DirectorySeparatorChar).Equals(baseFullPath.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
								{
									throw new IOException("Zip entry is outside the target directory: " + entry.FullName);
								}
								
								// Directory entries have a FullName ending in a slash and an empty
								// Name.
								if (string.IsNullOrEmpty(entry.Name))
								{
									// 这是一个目录条目
									Directory.CreateDirectory(destinationPath);
								}
								else
								{
									// 确保父目录存在
									string parentDir = Path.GetDirectoryName(destinationPath);
									if (!string.IsNullOrEmpty(parentDir))
									{
										// Parent folders are created because archives may list
										// files without separate directory entries. Existing files
										// are overwritten.
										Directory.CreateDirectory(parentDir);
									}
									
									// 提取文件
									entry.ExtractToFile(destinationPath, true);
								}
							}
						}
						
						// 解压完成，更新UI
						this.Invoke(new Action(() =>
						{
							this.progress.Value = 100;
							this.percentLabel.Text = "100%";
							this.statusLabel.Text = Localization.Text("extract_finish");
							this.startGameButton.Enabled = true;
							this.startGameButton.Text = Localization.Text("start_game");
							// The finishing steps only run when the named executable exists
							// somewhere under the folder. Otherwise the zip is kept and the
							// failure is only reported.
							string appExePath = this.FindAppExe(roamingAppDirectory);
							if (appExePath == null)
							{
								RalvilorLogger.Log("解压失败：未找到可执行文件", "ERROR");
								MessageBox.Show(Localization.Text("extract_fail"));
							}
							else
							{
								RalvilorLogger.Log("解压成功，找到可执行文件: " + appExePath, "INFO");
								
								// 检查是否是Google Play渠道
								if (GameConfig.pcchannel == InstallChannel.googlepc)
								{
									RalvilorLogger.Log("Google Play 渠道，创建 deeplink 快捷方式", "INFO");
									this.CreateGooglePlayShortcut(Path.GetFileNameWithoutExtension(this.exeFileName));
								}
								else
								{
									RalvilorLogger.Log("非 Google Play 渠道，创建普通快捷方式", "INFO");
									this.CreateDesktopShortcut(Path.GetFileNameWithoutExtension(this.exeFileName), appExePath);
								}
								
								// The version is written only after a successful unpack, so an
								// interrupted install makes `RequestConfig` see a mismatch and
								// download again.
								this.WriteGclid(appExePath);
								this.WriteGameVersion(this.gameVersion);
								RalvilorLogger.Log("版本号缓存成功: " + this.gameVersion, "INFO");
								
								// 生成卸载程序
								string uninstallerPath = UninstallGenerator.GenerateUninstaller(roamingAppDirectory, this.gameVersion);
								if (uninstallerPath != null)
								{
									RalvilorLogger.Log("卸载程序生成成功: " + uninstallerPath, "INFO");
									
									// 获取安装目录（可执行文件所在目录）
									string installPath = this.FindAppExe(roamingAppDirectory);
									if (installPath != null)
									{
										// The registry receives the executable's own folder, which
										// may sit deeper than the extraction root when the archive
										// has a top-level folder.
										installPath = Directory.GetParent(installPath).FullName;
									}
									else
									{
										installPath = roamingAppDirectory;
									}
									
									// 写入注册表
									bool regResult = RegistryManager.WriteInstallInfoToRegistry(installPath, this.gameVersion, uninstallerPath);
									if (regResult)
									{
										RalvilorLogger.Log("安装信息已写入注册表", "INFO");
									}
									else
									{
										RalvilorLogger.Log("写入注册表失败", "WARNING");
									}
								}
								else
								{
									RalvilorLogger.Log("生成卸载程序失败", "WARNING");
								}
								
								// The archive is removed last, after shortcut, version and
								// registry steps, so a failure before this point leaves it for
								// inspection.
								File.Delete(tempZipPath);
								RalvilorLogger.Log("删除临时压缩包: " + tempZipPath, "INFO");
							}
						}));
					}
					catch (Exception ex)
					{
						RalvilorLogger.LogException("文件解压过程发生异常", ex);
						// Any failure inside the worker, including the path check above, deletes
						// the zip and restores the download button on the UI thread.
						this.Invoke(new Action(() =>
						{
							MessageBox.Show(Localization.Text("extract_fail"));
							File.Delete(tempZipPath);
							this.startGameButton.Hide();
							this.startDownloadButton.Show();
						}));
					}
				});
			}
			catch (Exception ex)
			{
				// This outer catch only covers the synchronous cleanup before the worker starts.
				// Exceptions on the worker thread are handled by the inner catch.
				RalvilorLogger.LogException("解压失败，发生异常 ", ex);
				MessageBox.Show(Localization.Text("extract_fail"));
				File.Delete(tempZipPath);
				this.startGameButton.Hide();
				this.startDownloadButton.Show();
			}
		}

		/// <summary>
		/// Replaces any desktop shortcut of the same name with one pointing at the executable and
		/// starting in its folder. All errors are swallowed and reported only as false.
		/// </summary>
		public bool CreateDesktopShortcut(string fileName, string exePath)
		{
			try
			{
				string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\";
				if (File.Exists(desktop + fileName + ".lnk"))
				{
					File.Delete(desktop + fileName + ".lnk");
				}
				WshShell wshShell = new WshShell();
				IWshRuntimeLibrary.IWshShortcut wshShortcut = wshShell.CreateShortcut(desktop + fileName + ".lnk") as IWshRuntimeLibrary.IWshShortcut;
				wshShortcut.TargetPath = exePath;
				wshShortcut.WorkingDirectory = Path.GetDirectoryName(exePath);
				wshShortcut.Save();
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}

		private void LaunchGooglePlayDeeplink()
		{
			try
			{
				// The deeplink is handed to the shell, which opens it with whatever program is
				// registered for that scheme.
				string deeplinkUrl = "googleplaygames://launch/?pid=2&id=" + GameConfig.packageName;

				RalvilorLogger.Log("通过 Google Play deeplink 启动游戏: " + deeplinkUrl, "INFO");

				// 使用系统默认程序打开deeplink
				Process.Start(deeplinkUrl);
			}
			catch (Exception ex)
			{
				RalvilorLogger.LogException("通过 Google Play deeplink 启动失败", ex);
				throw;
			}
		}

		private void LaunchGameDirectly(string appExePath)
		{
			try
			{
				// The game is started directly from its path, with the installer's own
				// command-line arguments forwarded when any exist.
				Process process = new Process();
				process.StartInfo.FileName = appExePath;

				// 添加命令行参数
				if (GameConfig.CommandLineArgs != null && GameConfig.CommandLineArgs.Length > 0)
				{
					// 每个参数加上引号（转义其中的引号和末尾的反斜杠），含空格的参数不会被拆开
					process.StartInfo.Arguments = string.Join(" ", Array.ConvertAll(GameConfig.CommandLineArgs, arg => "\"" + Regex.Replace(Regex.Replace(arg, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\""));
					RalvilorLogger.Log("启动游戏并传递参数: " + process.StartInfo.Arguments, "INFO");
				}

				process.Start();
				RalvilorLogger.Log("成功启动游戏: " + appExePath, "INFO");
			}
			catch (Exception ex)
			{
				RalvilorLogger.LogException("直接启动游戏失败", ex);
				throw;
			}
		}

		/// <summary>
		/// Builds a desktop shortcut that opens the deeplink through the command interpreter, using
		/// the game executable's icon when it can be found.
		/// </summary>
		public bool CreateGooglePlayShortcut(string fileName)
		{
			try
			{
				string linkPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + fileName + ".lnk";

				// 删除已存在的快捷方式
				if (File.Exists(linkPath))
				{
					File.Delete(linkPath);
					RalvilorLogger.Log("删除已存在的快捷方式: " + linkPath, "INFO");
				}

				WshShell wshShell = new WshShell();
				IWshRuntimeLibrary.IWshShortcut shortcut = wshShell.CreateShortcut(linkPath) as IWshRuntimeLibrary.IWshShortcut;

				// 使用cmd执行deeplink，确保兼容性
				shortcut.TargetPath = Environment.GetEnvironmentVariable("ComSpec") ?? "cmd.exe";

				// 使用/c参数执行单条命令后退出
				string deeplinkUrl = "googleplaygames://launch/?pid=2&id=" + GameConfig.packageName;
				// The empty quoted title is needed because start treats its first quoted argument
				// as a window title, not as the target.
				shortcut.Arguments = "/c start \"\" \"" + deeplinkUrl + "\"";

				shortcut.WorkingDirectory = Environment.CurrentDirectory;
				shortcut.WindowStyle = 7; // 最小化启动

				// 设置图标为游戏exe文件
				string appExePath = this.FindAppExe(this.appDirectory);
				if (appExePath != null && File.Exists(appExePath))
				{
					// The ,0 suffix selects the first icon resource in the executable.
					shortcut.IconLocation = appExePath + ",0";
					RalvilorLogger.Log("设置快捷方式图标: " + appExePath, "INFO");
				}

				shortcut.Save();

				RalvilorLogger.Log("成功创建 Google Play 快捷方式: " + linkPath, "INFO");
				RalvilorLogger.Log("Deeplink: " + deeplinkUrl, "INFO");

				return true;
			}
			catch (Exception ex)
			{
				RalvilorLogger.LogException("创建 Google Play 快捷方式失败", ex);
				return false;
			}
		}

		/// <summary>
		/// Writes the installer's own file name, minus any duplicate-copy suffix, to egclid.txt
		/// beside the game executable. Failures are logged and never raised.
		/// </summary>
		public void WriteGclid(string exePath)
		{
			try
			{
				if (string.IsNullOrEmpty(exePath))
				{
					RalvilorLogger.Log("WriteGclid: exePath 参数为空", "ERROR");
					return;
				}

				string directoryName = Path.GetDirectoryName(exePath);
				if (string.IsNullOrEmpty(directoryName))
				{
					RalvilorLogger.Log("WriteGclid: 无法获取目录路径", "ERROR");
					return;
				}

				if (!Directory.Exists(directoryName))
				{
					Directory.CreateDirectory(directoryName);
					RalvilorLogger.Log("WriteGclid: 创建目录 " + directoryName, "INFO");
				}

				string filePath = Path.Combine(directoryName, "egclid.txt");

				// 使用当前安装器文件名（而不是游戏可执行文件名）
				string currentAppPath = this.GetType().Assembly.Location;
				string installerName = Path.GetFileNameWithoutExtension(currentAppPath);

				// 去除末尾的数字后缀
				string gclidContent = RemoveDuplicateNumberSuffix(installerName);

				using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
				{
					using (StreamWriter streamWriter = new StreamWriter(fileStream))
					{
						streamWriter.Write(gclidContent);
						streamWriter.Flush();
					}
				}

				RalvilorLogger.Log("WriteGclid: 成功写入 " + filePath + ", 内容: " + gclidContent, "INFO");
			}
			catch (Exception ex)
			{
				RalvilorLogger.LogException("WriteGclid: 写入 gclid 文件失败", ex);
			}
		}

		/// <summary>
		/// Strips one trailing counter in ASCII or full-width parentheses, with surrounding spaces.
		/// For example, "Setup (2)" becomes "Setup", while "Setup(2)x" is left unchanged because
		/// the counter is not at the end.
		/// </summary>
		private string RemoveDuplicateNumberSuffix(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return fileName;
			}

			// 匹配末尾的数字后缀模式：空格 + 括号 + 数字 + 括号 或 全角括号 + 数字 + 全角括号
			string pattern = @"\s*[\(（]\d+[\)）]\s*$";
			string result = Regex.Replace(fileName, pattern, "", RegexOptions.IgnoreCase).Trim();

			RalvilorLogger.Log($"RemoveDuplicateNumberSuffix: '{fileName}' -> '{result}'", "INFO");
			return result;
		}

		/// <summary>
		/// Depth-first search: files in a folder are checked before its subfolders, and the first
		/// exact, case-sensitive name match wins. It returns null when the folder or the file is
		/// absent.
		/// </summary>
		public string FindAppExe(string rootDirectory)
		{
			if (!Directory.Exists(rootDirectory))
			{
				return null;
			}
			DirectoryInfo directoryInfo = new DirectoryInfo(rootDirectory);
			foreach (FileInfo fileInfo in directoryInfo.GetFiles())
			{
				if (fileInfo.Name.Equals(this.exeFileName))
				{
					return fileInfo.FullName;
				}
			}
			foreach (DirectoryInfo subDirectory in directoryInfo.GetDirectories())
			{
				string appExePath = this.FindAppExe(subDirectory.FullName);
				if (appExePath != null)
				{
					return appExePath;
				}
			}
			return null;
		}

		/// <summary>
		/// Treats a response as range-capable unless it explicitly says "none". The result is only
		/// logged, and resume requests are sent regardless.
		/// </summary>
		private bool IsAcceptRanges(WebResponse res)
		{
			if (res.Headers["Accept-Ranges"] != null)
			{
				string value = res.Headers["Accept-Ranges"];
				if (value == "none")
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the raw contents of Version.txt, or an empty string when no version has been
		/// recorded yet.
		/// </summary>
		private string ReadGameVersion()
		{
			string path = string.Concat(new string[]
			{
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				"\\",
				GameConfig.company,
				GameConfig.gameCode,
				"\\",
				GameConfig.company,
				GameConfig.gameCode,
				"Version.txt"
			});
			if (File.Exists(path))
			{
				FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
				StreamReader streamReader = new StreamReader(fileStream);
				string result = streamReader.ReadToEnd();
				streamReader.Close();
				fileStream.Close();
				return result;
			}
			return "";
		}

		/// <summary>
		/// Overwrites Version.txt with the given version, creating the data folder when needed. A
		/// null version leaves any existing file untouched.
		/// </summary>
		private void WriteGameVersion(string gameVersion)
		{
			if (gameVersion == null)
			{
				return;
			}
			string dataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + GameConfig.company + GameConfig.gameCode;
			if (!Directory.Exists(dataDirectory))
			{
				Directory.CreateDirectory(dataDirectory);
			}
			string versionFile = dataDirectory + "\\" + GameConfig.company + GameConfig.gameCode + "Version.txt";
			if (File.Exists(versionFile))
			{
				File.Delete(versionFile);
			}
			FileStream fileStream = new FileStream(versionFile, FileMode.Create, FileAccess.Write);
			StreamWriter streamWriter = new StreamWriter(fileStream);
			streamWriter.Write(gameVersion);
			streamWriter.Flush();
			streamWriter.Close();
			fileStream.Close();
		}

		private void languageButton_Click(object sender, EventArgs e)
		{
			using (LanguageSelectionForm languageSelectionForm = new LanguageSelectionForm())
			{
				if (languageSelectionForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					// 语言已在 LanguageSelectionForm 中设置，UI会通过 OnLanguageChanged 事件自动更新
				}
			}
		}

		// 根据当前语言更新按钮文本
		private void UpdateLanguageButtonText()
		{
			// Each case shows the button caption in the selected language itself. Unlisted
			// languages fall back to English.
			switch (GameConfig.language)
			{
				case Language.CN:
					this.languageButton.Text = "语言";
					break;
				case Language.TW:
					this.languageButton.Text = "語言";
					break;
				case Language.EN:
					this.languageButton.Text = "Language";
					break;
				case Language.KR:
					this.languageButton.Text = "언어";
					break;
				case Language.TU:
					this.languageButton.Text = "Dil";
					break;
				case Language.ES:
					this.languageButton.Text = "Idioma";
					break;
				case Language.PT:
					this.languageButton.Text = "Língua";
					break;
				case Language.FR:
					this.languageButton.Text = "Langue";
					break;
				case Language.DE:
					this.languageButton.Text = "Sprache";
					break;
				case Language.RU:
					this.languageButton.Text = "Язык";
					break;
				default:
					this.languageButton.Text = "Language";
					break;
			}
		}

		// 语言变化事件处理
		private void OnLanguageChanged(Language newLanguage)
		{
			// The event may be raised from another thread, so the handler re-enters itself on the
			// UI thread before touching controls.
			if (this.InvokeRequired)
			{
				this.Invoke(new Action(() => OnLanguageChanged(newLanguage)));
				return;
			}

			// 更新语言按钮文本
			this.UpdateLanguageButtonText();
			// 更新所有界面文本
			this.fileSizeLabel.Text = Localization.Text("file_size");
			this.statusLabel.Text = Localization.Text("downloading");
			this.speedTitleLabel.Text = Localization.Text("speed");
			this.browseButton.Text = Localization.Text("browse");
			this.startDownloadButton.Text = Localization.Text("start_download");
			this.startGameButton.Text = Localization.Text("start_game");
			this.Text = Localization.Text("page_title");
		}

		/// <summary>
		/// All controls are children of the background picture, so transparent labels show the
		/// stretched image behind them.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
			this.backgroundBox = new PictureBox();
			this.progress = new ProgressBar();
			this.fileSizeLabel = new Label();
			this.percentLabel = new Label();
			this.speedLabel = new Label();
			this.statusLabel = new Label();
			this.speedTitleLabel = new Label();
			this.tipsLabel = new Label();
			this.installPath = new TextBox();
			this.browseButton = new Button();
			this.startDownloadButton = new Button();
			this.startGameButton = new Button();
			this.languageButton = new Button();
			this.versionLabel = new Label();
			this.folderBrowserDialog = new FolderBrowserDialog();
			((ISupportInitialize)this.backgroundBox).BeginInit();
			this.backgroundBox.SuspendLayout();
			base.SuspendLayout();
			this.backgroundBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.backgroundBox.Controls.Add(this.progress);
			this.backgroundBox.Controls.Add(this.fileSizeLabel);
			this.backgroundBox.Controls.Add(this.percentLabel);
			this.backgroundBox.Controls.Add(this.speedLabel);
			this.backgroundBox.Controls.Add(this.statusLabel);
			this.backgroundBox.Controls.Add(this.speedTitleLabel);
			this.backgroundBox.Controls.Add(this.tipsLabel);
			this.backgroundBox.Controls.Add(this.installPath);
			this.backgroundBox.Controls.Add(this.browseButton);
			this.backgroundBox.Controls.Add(this.startDownloadButton);
			this.backgroundBox.Controls.Add(this.startGameButton);
			this.backgroundBox.Controls.Add(this.languageButton);
			this.backgroundBox.Controls.Add(this.versionLabel);
			this.backgroundBox.Location = new Point(0, 0);
			this.backgroundBox.Name = "backgroundBox";
			this.backgroundBox.Size = new Size(800, 400);
			this.backgroundBox.SizeMode = PictureBoxSizeMode.StretchImage;
			this.backgroundBox.TabIndex = 0;
			this.backgroundBox.TabStop = false;
			this.progress.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.progress.Location = new Point(30, 360);
			this.progress.Name = "progress";
			this.progress.Size = new Size(740, 10);
			this.progress.Step = 1;
			this.progress.TabIndex = 1;
			this.fileSizeLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.fileSizeLabel.BackColor = Color.Transparent;
			this.fileSizeLabel.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.fileSizeLabel.ForeColor = Color.DarkGray;
			this.fileSizeLabel.Location = new Point(480, 340);
			this.fileSizeLabel.Name = "fileSizeLabel";
			this.fileSizeLabel.Size = new Size(150, 20);
			this.fileSizeLabel.TabIndex = 6;
			this.fileSizeLabel.TextAlign = ContentAlignment.TopRight;
			this.percentLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.percentLabel.BackColor = Color.Transparent;
			this.percentLabel.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.percentLabel.ForeColor = Color.DarkGray;
			this.percentLabel.Location = new Point(110, 340);
			this.percentLabel.Name = "percentLabel";
			this.percentLabel.Size = new Size(60, 20);
			this.percentLabel.TabIndex = 5;
			this.percentLabel.Text = "0%";
			this.speedLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.speedLabel.BackColor = Color.Transparent;
			this.speedLabel.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.speedLabel.ForeColor = Color.DarkGray;
			this.speedLabel.Location = new Point(705, 340);
			this.speedLabel.Name = "speedLabel";
			this.speedLabel.Size = new Size(70, 20);
			this.speedLabel.TabIndex = 8;
			this.speedLabel.Text = "0M/s";
			this.statusLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.statusLabel.BackColor = Color.Transparent;
			this.statusLabel.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.statusLabel.ForeColor = Color.DarkGray;
			this.statusLabel.Location = new Point(30, 340);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new Size(80, 20);
			this.statusLabel.TabIndex = 4;
			this.speedTitleLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.speedTitleLabel.BackColor = Color.Transparent;
			this.speedTitleLabel.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.speedTitleLabel.ForeColor = Color.DarkGray;
			this.speedTitleLabel.Location = new Point(645, 340);
			this.speedTitleLabel.Name = "speedTitleLabel";
			this.speedTitleLabel.Size = new Size(60, 20);
			this.speedTitleLabel.TabIndex = 7;
			this.speedTitleLabel.TextAlign = ContentAlignment.TopRight;
			this.tipsLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.tipsLabel.BackColor = Color.Transparent;
			this.tipsLabel.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.tipsLabel.ForeColor = Color.DarkGray;
			this.tipsLabel.Location = new Point(30, 370);
			this.tipsLabel.Name = "tipsLabel";
			this.tipsLabel.Size = new Size(740, 20);
			this.tipsLabel.TabIndex = 7;
			this.tipsLabel.TextAlign = ContentAlignment.MiddleCenter;
			this.installPath.Enabled = false;
			this.installPath.Location = new Point(30, 300);
			this.installPath.Name = "installPath";
			this.installPath.Size = new Size(400, 21);
			this.installPath.TabIndex = 1;
			this.browseButton.Location = new Point(450, 300);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new Size(70, 23);
			this.browseButton.TabIndex = 2;
			this.browseButton.UseVisualStyleBackColor = true;
			this.browseButton.Click += this.browseButton_Click;
			this.startDownloadButton.Location = new Point(540, 300);
			this.startDownloadButton.Name = "startDownloadButton";
			this.startDownloadButton.Size = new Size(70, 23);
			this.startDownloadButton.TabIndex = 3;
			this.startDownloadButton.UseVisualStyleBackColor = true;
			this.startDownloadButton.Click += this.startDownloadButton_Click;
			this.startGameButton.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.startGameButton.Location = new Point(670, 300);
			this.startGameButton.Name = "startGameButton";
			this.startGameButton.Size = new Size(100, 23);
			this.startGameButton.TabIndex = 9;
			this.startGameButton.UseVisualStyleBackColor = true;
			this.startGameButton.Click += this.startGameButton_Click;
			this.languageButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.languageButton.Location = new Point(730, 10);
			this.languageButton.Name = "languageButton";
			this.languageButton.Size = new Size(60, 23);
			this.languageButton.TabIndex = 10;
			this.languageButton.Text = "语言";
			this.languageButton.UseVisualStyleBackColor = true;
			this.languageButton.Click += this.languageButton_Click;
			// 版本號標籤
			this.versionLabel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.versionLabel.BackColor = Color.Transparent;
			this.versionLabel.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.versionLabel.ForeColor = Color.Gray;
			this.versionLabel.Location = new Point(700, 380);
			this.versionLabel.Name = "versionLabel";
			this.versionLabel.Size = new Size(90, 15);
			this.versionLabel.TabIndex = 11;
			this.versionLabel.Text = "v1.0.0.0";
			this.versionLabel.TextAlign = ContentAlignment.BottomRight;
			base.AutoScaleDimensions = new SizeF(96f, 96f);
			base.AutoScaleMode = AutoScaleMode.Dpi;
			base.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			base.ClientSize = new Size(800, 400);
			base.Controls.Add(this.backgroundBox);
			base.FormBorderStyle = FormBorderStyle.Fixed3D;
			base.Icon = (Icon)resources.GetObject("$this.Icon");
			base.MaximizeBox = false;
			base.Name = "MainForm";
			base.StartPosition = FormStartPosition.CenterScreen;
			base.FormClosing += this.MainForm_Closing;
			base.Load += this.MainForm_Load;
			((ISupportInitialize)this.backgroundBox).EndInit();
			this.backgroundBox.ResumeLayout(false);
			this.backgroundBox.PerformLayout();
			base.ResumeLayout(false);
		}
		
		/// <summary>
		/// On first show the URL is still null, so the configuration is fetched. RequestConfig may
		/// start the download and run its loop inside this call.
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (string.IsNullOrEmpty(this.exeDownloadUrl))
			{
				this.RequestConfig(true);
			}
			else
			{
				this.DownloadFile(this.exeDownloadUrl, "C:\\Users\\user\\AppData\\Local\\Temp\\" + GameConfig.gameCode + ".exe", this.progress, this.fileSizeLabel, this.percentLabel, this.speedLabel);
			}
			// Mono 的 PictureBox 一设置 ImageLocation 就开始异步加载，加载中再设置同一地址会抛出异常
			if (!string.IsNullOrEmpty(this.backgroundImageUrl) && this.backgroundBox.ImageLocation != this.backgroundImageUrl)
			{
				this.backgroundBox.ImageLocation = this.backgroundImageUrl;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Set by RequestConfig from the installer configuration, and used for download, extraction
		/// and version comparison.
		/// </summary>
		private string exeDownloadUrl = null;
		private string backgroundImageUrl = null;
		private string gameVersion = null;
		private string exeFileName = null;
		private string appDirectory = null;
		/// <summary>
		/// Folder receiving the downloaded zip. It is local Temp by default, but after browsing or
		/// restoring Path.txt it is the install folder itself.
		/// </summary>
		private string tempDirectory = null;
		/// <summary>
		/// Non-null only while a download holds the zip open, so the closing handler can release
		/// it.
		/// </summary>
		private FileStream downloadFileStream = null;
		private IContainer components = null;
		private PictureBox backgroundBox;
		private TextBox installPath;
		private Label fileSizeLabel;
		private Label percentLabel;
		private Label speedLabel;
		private Label statusLabel;
		private Label speedTitleLabel;
		private Label tipsLabel;
		private Label versionLabel;
		private ProgressBar progress;
		private Button browseButton;
		private Button startGameButton;
		private Button startDownloadButton;
		private FolderBrowserDialog folderBrowserDialog;
		private Button languageButton;
	}
}
