using System;

namespace ZalviNo
{
    /// <summary>
    /// 日志工具类
    /// </summary>
    public static class RalvilorLogger
    {
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="message">日志消息</param>
        /// <param name="logLevel">日志级别 (INFO, WARNING, ERROR)</param>
        public static void Log(string message, string logLevel = "INFO")
        {
            // 日志功能已禁用
        }

        /// <summary>
        /// 记录异常信息
        /// </summary>
        /// <param name="message">附加消息</param>
        /// <param name="ex">异常对象</param>
        public static void LogException(string message, Exception ex)
        {
            // 异常日志功能已禁用
        }

        /// <summary>
        /// 设置日志文件路径
        /// </summary>
        /// <param name="path">新的日志文件路径</param>
        public static void SetLogFilePath(string path)
        {
            // 已禁用
        }

        /// <summary>
        /// 清空日志文件
        /// </summary>
        public static void ClearLog()
        {
            // 已禁用
        }
    }
}
