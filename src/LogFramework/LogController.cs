/*
 * Static helpers that prefix each message with its sender and write it to Unity's log at info,
 * warning or error level.
 */
using UnityEngine;

namespace LogFramework
{
    public enum ColorType
    {
        White,
        Red,
        Green,
        Yellow,
        Orange,
        Cyan,
        Purple
    }

    /// <summary>
    /// 日志输出：[发送者类型] 内容
    /// </summary>
    public static class LogController
    {
        public static void Log(object sender, string msg, ColorType color = ColorType.White)
        {
            Debug.Log(Format(sender, msg));
        }

        public static void LogWorning(object sender, string msg)
        {
            Debug.LogWarning(Format(sender, msg));
        }

        public static void LogError(object sender, string msg)
        {
            Debug.LogError(Format(sender, msg));
        }

        static string Format(object sender, string msg)
        {
            // Uses the sender's runtime type name, or "null": Log(loginModule, "ok") writes
            // "[LoginModule] ok".
            return string.Format("[{0}] {1}", sender == null ? "null" : sender.GetType().Name, msg);
        }
    }
}
