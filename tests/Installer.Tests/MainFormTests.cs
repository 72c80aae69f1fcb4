using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows.Forms;
using AldeNix;
using BrisaVo;
using Microsoft.Win32;
using Xunit;

namespace Installer.Tests
{
    public class MainFormTests : InstallerTest
    {
        [Fact]
        public void InstallPutsTheGameShortcutUninstallerAndRegistryEntryInPlace()
        {
            OnUiThread(() =>
            {
                using (MainForm form = ShowMainForm())
                {
                    Install(form);
                    // No message box means that no install step reported an error.
                    Assert.Empty(Boxes);
                    Assert.True(File.Exists(Path.Combine(AppData, "bin", "x1.exe")));
                    Assert.Contains("TargetPath=" + Path.Combine(AppData, "bin", "x1.exe"), File.ReadAllLines(Shortcut));
                    Assert.Equal("Installer", File.ReadAllText(Path.Combine(AppData, "bin", "egclid.txt")));
                    // The version file is named company + gameCode + "Version.txt" and holds the
                    // downloaded version, 1.0.2.
                    Assert.Equal("1.0.2", File.ReadAllText(Path.Combine(AppData, "ralvilorx1Version.txt")));
                    Assert.True(File.Exists(Path.Combine(AppData, "uninstall.exe")));
                    Assert.True(File.Exists(Path.Combine(AppData, "uninstall.config")));
                    Assert.True(File.Exists(Path.Combine(AppData, "uninstall.bat")));
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryPath))
                    {
                        Assert.Equal("x1.exe", key.GetValue("DisplayName"));
                        Assert.Equal(Path.Combine(AppData, "bin"), key.GetValue("InstallLocation"));
                        // UninstallString may be quoted, so the quotes are trimmed before the file
                        // is checked.
                        Assert.True(File.Exists(((string)key.GetValue("UninstallString")).Trim('"')));
                    }
                    Assert.True(Get<Button>(form, "startGameButton").Enabled);
                }
            });
        }

        [Fact]
        public void StartGamePassesTheInstallerArgumentsToTheGame()
        {
            OnUiThread(() =>
            {
                using (MainForm form = ShowMainForm())
                {
                    // The first window only installs, so the game exists before a second window
                    // starts it.
                    Install(form);
                }
            });
            string argsFile = Path.Combine(AppData, "bin", "args.txt");
            // These are set after the install, so only the game start reads them.
            GameConfig.CommandLineArgs = new[] { "-server", "7" };
            OnUiThread(() =>
            {
                // Not shown: Application.Exit after the start would close a shown window, and its
                // closing handler ends the process.
                using (MainForm form = new MainForm())
                {
                    // The config is requested directly, because this window is never shown and
                    // OnShown does not run.
                    form.RequestConfig(true);
                    Call(form, "startGameButton_Click", form, EventArgs.Empty);
                }
            });
            PumpUntil(() => File.Exists(argsFile));
            // The game joins its arguments with a space, so "-server" and "7" become "-server 7".
            Assert.Equal("-server 7", File.ReadAllText(argsFile));
        }

        [Fact]
        public void ADifferentCachedVersionOffersAnUpdate()
        {
            Directory.CreateDirectory(AppData);
            // A saved path and a cached version 1.0.1 that differs from the server's version make
            // the window offer Update.
            File.WriteAllText(Path.Combine(AppData, "ralvilorx1Path.txt"), AppData);
            File.WriteAllText(Path.Combine(AppData, "ralvilorx1Version.txt"), "1.0.1");
            OnUiThread(() =>
            {
                using (MainForm form = ShowMainForm())
                {
                    Assert.Equal("Update", Get<Button>(form, "startDownloadButton").Text);
                    Assert.False(Get<Button>(form, "startGameButton").Visible);
                }
            });
        }

        [Fact]
        public void InstallPathIsRefusedWhenTooLongOrWithAListedCharacter()
        {
            OnUiThread(() =>
            {
                using (MainForm form = new MainForm())
                {
                    // "/games/" plus 150 letters gives a 157-character path, which is refused for
                    // its length. The next path is refused for its #.
                    Assert.False((bool)Call(form, "ValidateInstallPath", "/games/" + new string('a', 150)));
                    Assert.False((bool)Call(form, "ValidateInstallPath", "/games/x#1"));
                    Assert.True((bool)Call(form, "ValidateInstallPath", "/games/ralvilorx1"));
                }
            });
            // Exactly two boxes appear, one for each refusal, because the valid path shows none.
            Assert.Equal(new[] { Localization.Text("path_invalid"), Localization.Text("path_invalid") }, Boxes);
        }

        [Fact]
        public void SetLanguageChangesTheWindowTexts()
        {
            OnUiThread(() =>
            {
                using (MainForm form = new MainForm())
                {
                    // The window follows LanguageChanged, so its texts change without the window
                    // being recreated.
                    GameConfig.SetLanguage(Language.DE);
                    Assert.Equal("Spiel-Startprogramm", form.Text);
                    Assert.Equal("Sprache", Get<Button>(form, "languageButton").Text);
                    Assert.Equal("Installieren", Get<Button>(form, "startDownloadButton").Text);
                }
            });
        }

        [Fact]
        public void AnUnknownGameCodeOffersNothingAndShowsNoError()
        {
            // The InstallerTest constructor resets gameCode to x1 before the next test.
            GameConfig.gameCode = "zz";
            OnUiThread(() =>
            {
                using (MainForm form = ShowMainForm())
                {
                    Assert.Null(Get<string>(form, "exeDownloadUrl"));
                    Assert.False(Get<Button>(form, "startGameButton").Visible);
                }
            });
            Assert.Empty(Boxes);
        }

        [Fact]
        public void AConfigServerErrorIsShownAsInitFailure()
        {
            // Pointing the base URL at a missing path makes the config request fail.
            ZalviNo.Properties.Settings.Default["ConfigBaseUrl"] = Environment.GetEnvironmentVariable("CONFIG_BASE_URL") + "missing/";
            OnUiThread(() =>
            {
                using (MainForm form = ShowMainForm())
                {
                    // Messages are pumped until the failure box opens.
                    PumpUntil(() => Boxes.Count > 0);
                    Assert.True(Get<Button>(form, "startDownloadButton").Visible);
                }
            });
            Assert.Equal(new[] { Localization.Text("init_fail") }, Boxes);
        }

        [Fact]
        public void APartialDownloadIsCompleted()
        {
            // The same zip the installer downloads is fetched here, and only its first half is
            // left at TempZip. For example, a 1000-byte zip leaves 500 bytes.
            byte[] zip = new WebClient().DownloadData(Environment.GetEnvironmentVariable("CONFIG_BASE_URL") + "files/x1.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(TempZip));
            using (FileStream partial = File.Create(TempZip))
            {
                partial.Write(zip, 0, zip.Length / 2);
            }
            OnUiThread(() =>
            {
                using (MainForm form = ShowMainForm())
                {
                    // The test passes only if the install completes the half file instead of
                    // failing on it.
                    Install(form);
                }
            });
            Assert.Empty(Boxes);
            Assert.True(File.Exists(Path.Combine(AppData, "bin", "x1.exe")));
        }

        [Fact]
        public void AZipEntryOutsideTheTargetFolderIsRefused()
        {
            string target = Path.Combine(AppData, "game");
            string outside = Path.Combine(AppData, "evil.txt");
            Directory.CreateDirectory(target);
            string zipPath = Path.Combine(AppData, "evil.zip");
            using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                // The entry ../evil.txt would resolve to AppData/evil.txt, outside the target
                // folder.
                archive.CreateEntry("../evil.txt");
            }
            OnUiThread(() =>
            {
                using (MainForm form = ShowMainForm())
                {
                    form.ExtractFile(zipPath, target);
                    PumpUntil(() => Boxes.Count > 0);
                }
            });
            Assert.Equal(new[] { Localization.Text("extract_fail") }, Boxes);
            Assert.False(File.Exists(outside));
            // The zip is deleted even though the extraction was refused.
            Assert.False(File.Exists(zipPath));
        }
    }
}
