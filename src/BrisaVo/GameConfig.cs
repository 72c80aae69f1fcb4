using System;

namespace BrisaVo
{
    /// <summary>
    /// 界面语言，顺序与 LanguageSelectionForm 相同
    /// </summary>
    public enum Language
    {
        CN,
        TW,
        EN,
        KR,
        TU,
        ES,
        PT,
        FR,
        DE,
        RU
    }

    /// <summary>
    /// 安装渠道
    /// </summary>
    public enum InstallChannel
    {
        pc,
        googlepc
    }

    /// <summary>
    /// 配置服务器所在区域
    /// </summary>
    public enum InstallRegion
    {
        tw,
        ae,
        kr,
        cn,
        gl
    }

    /// <summary>
    /// 本安装器的游戏配置
    /// </summary>
    public static class GameConfig
    {
        public static string company = "ralvilor";
        public static string gameCode = "x1";
        public static Language language = Language.EN;
#if DEBUG
        public static bool debug = true;
#else
        public static bool debug = false;
#endif
        public static string installerVersion = "1.0.0.0";
        public static InstallChannel pcchannel = InstallChannel.pc;
        public static InstallRegion region = InstallRegion.gl;
        public static string packageName = "com.ralvilor.x1";
        public static string exeFileName = null;
        public static string[] CommandLineArgs = null;

        /// <summary>
        /// 语言变化事件，参数为新语言
        /// </summary>
        public static event Action<Language> LanguageChanged;

        /// <summary>
        /// 设置语言并通知订阅者
        /// </summary>
        public static void SetLanguage(Language newLanguage)
        {
            language = newLanguage;
            LanguageChanged?.Invoke(newLanguage);
        }

        public static void SetExeFileName(string fileName)
        {
            exeFileName = fileName;
        }

        /// <summary>
        /// 返回 Localization 键的语言前缀，例如 Language.CN 返回 "cn"
        /// </summary>
        public static string GetLanguageCode(Language lang)
        {
            return lang.ToString().ToLower();
        }
    }
}
