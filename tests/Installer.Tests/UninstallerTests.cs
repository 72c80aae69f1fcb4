/*
 * Checks uninstall mode end to end: a generated uninstaller run as its own process, the entry
 * point with no uninstall config beside it, and the registry helpers. Each test starts from the
 * clean state made by the InstallerTest constructor. The first test relies on uninstall.exe
 * reading the uninstall.config written next to it.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AldeNix;
using BrisaVo;
using Microsoft.Win32;
using Xunit;

namespace Installer.Tests
{
    public class UninstallerTests : InstallerTest
    {
        [Fact]
        public void SilentUninstallRemovesTheRegistryEntryFoldersAndShortcut()
        {
            GameConfig.SetExeFileName("x1.exe");
            string installPath = Path.Combine(AppData, "bin");
            Directory.CreateDirectory(installPath);
            // Empty files stand in for the game and the shortcut, since only their removal is
            // checked.
            File.WriteAllText(Path.Combine(installPath, "x1.exe"), "");
            File.WriteAllText(Shortcut, "");
            // The config's InstallPath is AppData, which is the same folder as the data folder
            // ralvilorx1, so Run lists it once and a single recursive delete removes the game too.
            string uninstaller = UninstallGenerator.GenerateUninstaller(AppData, "1.0.2");
            Assert.True(RegistryManager.WriteInstallInfoToRegistry(installPath, "1.0.2", uninstaller));

            // /S skips the confirmation and result boxes, so the process ends without any clicks.
            using (Process process = Process.Start(uninstaller, "/S"))
            {
                Assert.True(process.WaitForExit(60000));
            }
            Assert.False(Directory.Exists(AppData));
            Assert.False(File.Exists(Shortcut));
            Assert.Null(Registry.LocalMachine.OpenSubKey(RegistryPath));
        }

        [Fact]
        public void WithoutUninstallConfigTheInstallerWindowStarts()
        {
            bool mainFormOpened = false;
            OnUiThread(() =>
            {
                // The watcher ticks inside the message loop that the entry point runs on this
                // thread.
                using (Timer watcher = new Timer { Interval = 100 })
                {
                    watcher.Tick += (sender, e) =>
                    {
                        MainForm form = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
                        if (form != null)
                        {
                            mainFormOpened = true;
                            // Dispose, not Close: the window's closing handler ends the process.
                            form.Dispose();
                        }
                    };
                    watcher.Start();
                    // Program.Main is invoked by reflection with no arguments. Application.Run
                    // returns once the watcher disposes the window.
                    typeof(MainForm).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
                }
            });
            Assert.True(mainFormOpened);
            // No box means the uninstall flow did not run.
            Assert.Empty(Boxes);
        }

        [Fact]
        public void RegistryEntryIsReadAndAMissingOneCountsAsRemoved()
        {
            GameConfig.SetExeFileName("x1.exe");
            Assert.True(RegistryManager.WriteInstallInfoToRegistry(AppData, "1.0.2", "uninstall.exe"));
            Assert.Equal(AppData, RegistryManager.ReadInstallPathFromRegistry());
            Assert.True(RegistryManager.RemoveInstallInfoFromRegistry());
            Assert.Null(RegistryManager.ReadInstallPathFromRegistry());
            // A second removal, with the key already gone, still returns true, so a missing entry
            // does not make Run report an incomplete uninstall.
            Assert.True(RegistryManager.RemoveInstallInfoFromRegistry());
        }
    }
}
