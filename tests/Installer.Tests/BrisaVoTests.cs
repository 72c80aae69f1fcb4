/*
 * Tests the registry entry and the uninstaller files against the real registry and file system,
 * each starting from the clean state the InstallerTest constructor sets up.
 */
using System.IO;
using System.Text;
using BrisaVo;
using Microsoft.Win32;
using Xunit;

namespace Installer.Tests
{
    public class BrisaVoTests : InstallerTest
    {
        [Fact]
        public void PublisherIsNamedAfterKnownCompaniesWhateverTheCase()
        {
            GameConfig.SetExeFileName("x1.exe");
            // Publisher is mapped from the company name whatever its case, so MOVER matches a
            // known company. An unknown name such as acme is used as written.
            foreach (string[] pair in new[] { new[] { "MOVER", "Harbor Interactive" }, new[] { "lorsarel", "LorsaRel Games" }, new[] { "acme", "acme" } })
            {
                GameConfig.company = pair[0];
                Assert.True(RegistryManager.WriteInstallInfoToRegistry(AppData, "1.0.2", "uninstall.exe"));
                // Each company writes its own key named company_x1, so the key is deleted below
                // before the next pair.
                string path = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + pair[0] + "_x1";
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    Assert.Equal(pair[1], key.GetValue("Publisher"));
                }
                Registry.LocalMachine.DeleteSubKeyTree(path);
            }
        }

        [Fact]
        public void UninstallConfigAndBatchNameTheInstall()
        {
            // The % in the folder name checks escaping: the batch file must write it as %% in its
            // cd command.
            string installPath = Path.Combine(AppData, "100%", "ralvilorx1");
            Directory.CreateDirectory(installPath);
            Assert.Equal(Path.Combine(installPath, "uninstall.exe"), UninstallGenerator.GenerateUninstaller(installPath, "1.0.2"));

            string[] config = File.ReadAllLines(Path.Combine(installPath, "uninstall.config"));
            Assert.Contains("Mode=Uninstall", config);
            Assert.Contains("InstallPath=" + installPath, config);
            Assert.Contains("AppName=ralvilor_x1", config);
            Assert.Contains("GameVersion=1.0.2", config);
            // With company ralvilor, the config's Publisher is Ralvilor Company.
            Assert.Contains("Publisher=Ralvilor Company", config);

            // The batch is read as GBK so that its Chinese echo text compares equal.
            string batch = File.ReadAllText(Path.Combine(installPath, "uninstall.bat"), Encoding.GetEncoding("GBK"));
            Assert.Contains("echo 正在卸载 ralvilor_x1...", batch);
            Assert.Contains("cd /d \"" + Path.Combine(AppData, "100%%") + "\"", batch);
            Assert.Contains("rmdir /s /q \"ralvilorx1\"", batch);
        }
    }
}
