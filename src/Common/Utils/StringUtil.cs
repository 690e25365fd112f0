using System.Globalization;

namespace lansaTor.Common.Utils;

public static class StringUtil
{
    /// <summary>
    /// 头像上显示的文字：姓名的首个字（按完整字符取，如表情符号不会被截断）。
    /// </summary>
    public static string GetSubStringName(string name)
    {
        return StringInfo.GetNextTextElement(name, 0);
    }
}
