/*
 * Records, reads and removes the game's entry under the Windows uninstall key in
 * HKEY_LOCAL_MACHINE, which is where Programs and Features lists installed software. All three
 * public methods build the same subkey path from GameConfig's company and game code through
 * GetAppDisplayName, so reading and removing find what writing created only while those values
 * stay unchanged. Writing fills in the display fields, the uninstall commands, the date and a size
 * measured by walking the install folder. Errors are caught and turned into false or null instead
 * of being thrown, and writing or deleting under HKLM normally needs administrator rights.
 */
using System;
using System.IO;
using Microsoft.Win32;
using ZalviNo;

namespace BrisaVo
{
    /// <summary>
    /// 注册表管理器
    /// </summary>
    public static class RegistryManager
    {
        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE; each installed program gets its own subkey below this
        /// path.
        /// </summary>
        private const string UNINSTALL_REGISTRY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        
        /// <summary>
        /// 写入安装信息到注册表（用于"Programs and Features"中显示）
        /// </summary>
        /// <param name="installPath">安装路径</param>
        /// <param name="gameVersion">游戏版本</param>
        /// <param name="uninstallExePath">卸载程序路径</param>
        /// <returns>是否成功</returns>
        public static bool WriteInstallInfoToRegistry(string installPath, string gameVersion, string uninstallExePath)
        {
            try
            {
                string displayName = GetAppDisplayName();
                string registryPath = $@"{UNINSTALL_REGISTRY_PATH}\{displayName}";
                
                // CreateSubKey opens the key if it already exists, so installing again overwrites
                // the values instead of failing; a null key falls through to the final return
                // false.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(registryPath))
                {
                    if (key != null)
                    {
                        // The list shows exeFileName, while the subkey itself is named
                        // company_gameCode, so the two names can differ.
                        key.SetValue("DisplayName", GameConfig.exeFileName);
                        key.SetValue("DisplayVersion", gameVersion);
                        key.SetValue("Publisher", GetPublisherName());
                        key.SetValue("InstallLocation", installPath);
                        // Both forms quote the path so spaces in the install folder survive.
                        key.SetValue("UninstallString", $"\"{uninstallExePath}\"");
                        // "/S" is the switch passed to the copied executable.
                        key.SetValue("QuietUninstallString", $"\"{uninstallExePath}\" /S");
                        // Stamps the local date as eight digits, in the same format that
                        // CreateUninstallConfig writes.
                        key.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
                        
                        // 计算安装文件大小（以KB为单位）
                        long sizeInBytes = GetDirectorySize(installPath);
                        // EstimatedSize is in kilobytes and the integer division truncates; for
                        // example, 1,500,000 bytes is stored as 1464.
                        key.SetValue("EstimatedSize", sizeInBytes / 1024, RegistryValueKind.DWord);
                        
                        // 设置其他属性
                        key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                        // Setting NoModify and NoRepair to 1 hides the Modify and Repair actions
                        // in Programs and Features.
                        key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                        
                        // True is returned only after every value is set; an exception partway
                        // through can leave a partly filled key and returns false.
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                RalvilorLogger.LogException($"注册表写入失败", ex);
                return false;
            }
            
            // Reached only when CreateSubKey returned null without throwing.
            return false;
        }
        
        /// <summary>
        /// 从注册表中移除安装信息
        /// </summary>
        /// <returns>是否成功</returns>
        public static bool RemoveInstallInfoFromRegistry()
        {
            try
            {
                string displayName = GetAppDisplayName();
                string registryPath = $@"{UNINSTALL_REGISTRY_PATH}\{displayName}";
                
                RalvilorLogger.Log($"准备删除注册表项: HKEY_LOCAL_MACHINE\\{registryPath}", "INFO");
                
                // The key is opened read-only just to test that it exists; the using block
                // releases the handle before the tree is deleted.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryPath))
                {
                    if (key == null)
                    {
                        RalvilorLogger.Log($"注册表项不存在，无需删除", "INFO");
                        // A missing key counts as success, so running the uninstall a second time
                        // does not report failure.
                        return true; // 注册表项不存在，认为删除成功
                    }
                }
                
                // Passing false stops DeleteSubKeyTree from throwing if the key vanished after the
                // check; any subkeys are removed as well.
                Registry.LocalMachine.DeleteSubKeyTree(registryPath, false);
                RalvilorLogger.Log($"成功删除注册表项", "INFO");
                return true;
            }
            catch (UnauthorizedAccessException uaEx)
            {
                // The specific catches come before the general one so that each cause is logged
                // with its own message; every path returns false.
                RalvilorLogger.LogException($"删除注册表项权限不足，需要管理员权限", uaEx);
                return false;
            }
            catch (ArgumentException argEx)
            {
                RalvilorLogger.LogException($"注册表项路径无效", argEx);
                return false;
            }
            catch (System.Security.SecurityException secEx)
            {
                RalvilorLogger.LogException($"删除注册表项安全权限不足", secEx);
                return false;
            }
            catch (Exception ex)
            {
                RalvilorLogger.LogException($"删除注册表项时发生未知错误", ex);
                return false;
            }
        }
        
        /// <summary>
        /// 从注册表读取安装路径
        /// </summary>
        /// <returns>安装路径，如果未找到则返回null</returns>
        public static string ReadInstallPathFromRegistry()
        {
            try
            {
                string displayName = GetAppDisplayName();
                string registryPath = $@"{UNINSTALL_REGISTRY_PATH}\{displayName}";
                
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryPath))
                {
                    if (key != null)
                    {
                        // A missing InstallLocation value gives null through the ?. operator, the
                        // same result as a missing key or an exception.
                        return key.GetValue("InstallLocation")?.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                RalvilorLogger.LogException($"从注册表读取安装路径失败", ex);
            }
            
            return null;
        }
        
        /// <summary>
        /// 获取应用程序显示名称
        /// </summary>
        /// <returns>应用程序显示名称</returns>
        private static string GetAppDisplayName()
        {
            // Example: company "ralvilor" and game code "x1" give the subkey "ralvilor_x1".
            return $"{GameConfig.company}_{GameConfig.gameCode}";
        }
        
        /// <summary>
        /// 获取发布者名称
        /// </summary>
        /// <returns>发布者名称</returns>
        private static string GetPublisherName()
        {
            // The match ignores case, so "Mover" gives "Harbor Interactive"; any other company
            // name is returned exactly as configured.
            switch (GameConfig.company.ToLower())
            {
                // UninstallGenerator has an identical table; keep the two in step so that the
                // registry Publisher and the config Publisher agree.
                case "mover":
                    return "Harbor Interactive";
                case "ralvilor":
                    return "Ralvilor Company";
                case "lorsarel":
                    return "LorsaRel Games";
                default:
                    return GameConfig.company;
            }
        }
        
        /// <summary>
        /// 计算目录大小
        /// </summary>
        /// <param name="directoryPath">目录路径</param>
        /// <returns>目录大小（字节）</returns>
        private static long GetDirectorySize(string directoryPath)
        {
            try
            {
                // A missing folder yields 0, so EstimatedSize is written as 0.
                if (!Directory.Exists(directoryPath))
                    return 0;
                    
                DirectoryInfo dirInfo = new DirectoryInfo(directoryPath);
                long size = 0;
                
                // The search recurses into every subfolder; a single unreadable folder throws and
                // the whole result falls back to 0 rather than a partial sum.
                foreach (FileInfo fileInfo in dirInfo.GetFiles("*", SearchOption.AllDirectories))
                {
                    size += fileInfo.Length;
                }
                
                return size;
            }
            catch (Exception ex)
            {
                RalvilorLogger.LogException($"计算目录大小失败", ex);
                return 0;
            }
        }
    }
}
