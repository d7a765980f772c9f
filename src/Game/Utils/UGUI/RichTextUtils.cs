/*
 * Wraps text in a rich-text color tag, so ("Hi", "FF0000") becomes <color=#FF0000>Hi</color>.
 */
namespace Game.Utils.UGUI
{
    public static class RichTextUtils
    {
        /// <summary>
        /// 富文本颜色，color 为十六进制 RRGGBB
        /// </summary>
        public static string GetColoredString(string str, string color)
        {
            return string.Format("<color=#{0}>{1}</color>", color, str);
        }
    }
}
