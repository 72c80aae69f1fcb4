/*
 * Turns the install folder into something that can uninstall itself: it copies the running
 * executable in as uninstall.exe, writes an uninstall.config beside it with the install details,
 * and writes a batch file that does the removal with a confirmation prompt. The config step
 * rethrows on failure, so GenerateUninstaller then returns null. A failure in the batch step is
 * only logged. The AppName written to both files uses the same company_gameCode form as the
 * registry subkey, and the batch file deletes that subkey by that name.
 */
using System;
using System.IO;
using System.Reflection;
using ZalviNo;

namespace BrisaVo
{
    /// <summary>
    /// 卸载程序生成器
    /// </summary>
    public static class UninstallGenerator
    {
        /// <summary>
        /// 生成卸载程序到指定目录
        /// </summary>
        /// <param name="installPath">游戏安装路径</param>
        /// <param name="gameVersion">游戏版本</param>
        /// <returns>生成的卸载程序路径，失败返回null</returns>
        public static string GenerateUninstaller(string installPath, string gameVersion)
        {
            // Returns null if the copy or the config fails. A failure in the batch helper is
            // caught inside it, so a path can be returned while the batch file is missing.
            try
            {
                // 生成卸载程序路径
                string uninstallerPath = Path.Combine(installPath, "uninstall.exe");
                
                // 复制当前程序作为卸载程序
                string currentExePath = Assembly.GetExecutingAssembly().Location;
                // Overwriting is allowed so that reinstalling over an older uninstall.exe works;
                // if a later step throws, the copy stays in place but null is returned.
                File.Copy(currentExePath, uninstallerPath, true);
                
                // 创建卸载配置文件
                CreateUninstallConfig(installPath, gameVersion);
                
                // 创建卸载批处理文件（备用）
                CreateUninstallBatch(installPath);
                
                RalvilorLogger.Log($"成功生成卸载程序: {uninstallerPath}", "INFO");
                return uninstallerPath;
            }
            catch (Exception ex)
            {
                RalvilorLogger.LogException($"生成卸载程序失败", ex);
                return null;
            }
        }
        
        /// <summary>
        /// 创建卸载配置文件
        /// </summary>
        /// <param name="installPath">安装路径</param>
        /// <param name="gameVersion">游戏版本</param>
        private static void CreateUninstallConfig(string installPath, string gameVersion)
        {
            try
            {
                string configPath = Path.Combine(installPath, "uninstall.config");
               // Must match RegistryManager's subkey name, because the config and the batch file
               // identify the install by this value.
               string appName=GameConfig.company + "_" + GameConfig.gameCode ;
               // The values are written as given, one key=value line each under a single section
               // header.
               string configContent = $@"[UninstallConfig]
Mode=Uninstall
InstallPath={installPath}
AppName={appName}
GameVersion={gameVersion}
Publisher={GetPublisherName()}
InstallDate={DateTime.Now:yyyyMMdd}
";
                
                // Encoding.UTF8 writes a byte-order mark, so whatever reads this file has to
                // accept one.
                File.WriteAllText(configPath, configContent, System.Text.Encoding.UTF8);
                RalvilorLogger.Log($"创建卸载配置文件: {configPath}", "INFO");
            }
            catch (Exception ex)
            {
                RalvilorLogger.LogException($"创建卸载配置文件失败", ex);
                // 没有配置文件，卸载程序无法进入卸载模式
                throw;
            }
        }
        
        /// <summary>
        /// 创建卸载批处理文件（备用方案）
        /// </summary>
        /// <param name="installPath">安装路径</param>
        private static void CreateUninstallBatch(string installPath)
        {
            try
            {
                string batchPath = Path.Combine(installPath, "uninstall.bat");
                string appName=GameConfig.company + "_" + GameConfig.gameCode ;
                // Trailing separators are trimmed first so that, for example, "D:\Games\X1\"
                // splits into "D:\Games" and "X1"; without the trim, GetFileName returns an empty
                // string.
                string parentDir = EscapeForBatch(Path.GetDirectoryName(installPath.TrimEnd('\\', '/')));
                string dirName = EscapeForBatch(Path.GetFileName(installPath.TrimEnd('\\', '/')));
                // In this verbatim string "" produces one quote character in the output; the 2>nul
                // suffixes hide errors when a process, shortcut or key is already gone, and the
                // script changes to the parent folder so that rmdir is not removing the current
                // directory.
                string batchContent = $@"@echo off
echo 正在卸载 {appName}...
echo.

REM 询问用户确认
set /p confirm=确定要卸载 {appName} 吗? (Y/N):
if /i not ""%confirm%""==""Y"" goto :cancel

echo 正在停止相关进程...
taskkill /f /im ""{GameConfig.gameCode}.exe"" 2>nul
taskkill /f /im ""{GameConfig.company}{GameConfig.gameCode}.exe"" 2>nul

echo 正在删除桌面快捷方式...
del ""%USERPROFILE%\Desktop\{GameConfig.gameCode}.lnk"" 2>nul
del ""%USERPROFILE%\Desktop\{GameConfig.company}{GameConfig.gameCode}.lnk"" 2>nul

echo 正在从注册表移除安装信息...
reg delete ""HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{appName}"" /f 2>nul

echo 正在删除安装文件...
cd /d ""{parentDir}""
rmdir /s /q ""{dirName}"" 2>nul

echo 卸载完成！
pause
goto :end

:cancel
echo 卸载已取消。
pause

:end
";
                
                // GBK is used so that cmd, reading the file in a Chinese system code page, shows
                // the Chinese echo lines correctly; an exception here is swallowed, so the
                // uninstaller path is still returned.
                File.WriteAllText(batchPath, batchContent, System.Text.Encoding.GetEncoding("GBK"));
                RalvilorLogger.Log($"创建卸载批处理文件: {batchPath}", "INFO");
            }
            catch (Exception ex)
            {
                RalvilorLogger.LogException($"创建卸载批处理文件失败", ex);
            }
        }
        
        /// <summary>
        /// 转义批处理中的百分号
        /// </summary>
        private static string EscapeForBatch(string value)
        {
            // Doubles each percent sign so that cmd does not treat it as a variable reference; for
            // example, "100%Games" becomes "100%%Games", and null passes through unchanged.
            return value?.Replace("%", "%%");
        }
        
        /// <summary>
        /// 获取发布者名称
        /// </summary>
        /// <returns>发布者名称</returns>
        private static string GetPublisherName()
        {
            // Must stay identical to the table in RegistryManager, or the config and the registry
            // will show different publishers.
            switch (GameConfig.company.ToLower())
            {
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
    }
}
