using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace lansaTor.SubtitleModule
{
    /// <summary>
    /// 指定文字高亮的TextBlock
    /// 使用方式：
    /// <local:HighlightTextblock Text="高亮显示的文本示例" HiText="高亮" />
    /// 高亮显示的文本示例
    /// Text是正常的文本
    /// HiText是要高亮显示的文本
    /// </summary>
    public class HighlightTextblock:TextBlock
    {
        // HiText 自定义属性 用于外部绑定
        public static readonly DependencyProperty HiTextProperty = DependencyProperty.Register("HiText", typeof(string), typeof(HighlightTextblock), new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnHiTextChanged)));

        public string DefaultText { get; set; }  // 防止在绑定时更新Text后失去原始数据，使用一个默认变量存储该值

        public string HiText
        {
            get { return (string)GetValue(HiTextProperty); }
            set { SetValue(HiTextProperty, value); }
        }


        private static void OnHiTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HighlightTextblock HT = d as HighlightTextblock;
            // A null HiText leaves the current display unchanged.
            if (e.NewValue != null)
            {
                HT.UpdateHighText(e.NewValue.ToString());  // HiText 属性改变后，更新文字显示
            }

        }

        /// <summary>
        /// 当高亮内容改变是，将该文本对应的文本高亮：使用 Text，HiText，DefaultText 进行对比
        /// </summary>
        /// <param name="hiText"></param>
        private void UpdateHighText(string hiText)
        {
            // 对于默认属性赋值进行处理；当对Text进行改变时使用；忽略Text属性进行更新
            if (string.IsNullOrEmpty(DefaultText) || DefaultText != Text)
            {
                // After highlighting, Text reads back as the joined runs, which equals the
                // original, so DefaultText is only replaced when Text was set to something new.
                DefaultText = Text;
            }

            if (!string.IsNullOrEmpty(hiText))    // 当 HiText 内容升高不为空是，通过正则表达式，动态寻找默认文本的索引
            {
                // Clearing Text removes the previous runs so the new ones are not appended after
                // them. SetCurrentValue keeps a binding on Text, which a plain set would remove.
                SetCurrentValue(TextProperty, string.Empty);  // 清空显示的文本
                var strList = System.Text.RegularExpressions.Regex.Split(DefaultText, System.Text.RegularExpressions.Regex.Escape(hiText), System.Text.RegularExpressions.RegexOptions.IgnoreCase); // 拆分原始文本，使用正则表达式查找 HiText文本对应的索引【无论大小写】
                for (int i = 0; i < strList.Length; i++)
                {
                    Inlines.Add(new Run(strList[i]));  // 添加未被 highText 分隔的文本
                    // Split yields one more piece than there are matches, so a highlight goes only
                    // between pieces. For example, "Hi hi" split by "hi" gives "", " ", "", with
                    // two highlights.
                    if (i< strList.Length-1)  // 在所有文本之间【指 分割之后】添加 highText对应的匹配到的文本
                    {
                        // 获取”highText对应的匹配到的文本“的正确写法
                        // DefaultText 和 highText 在字符串上可能有所不同【不区分大小写等因素，所以使用 DefaultText.IndexOf 得到对应的索引，使用 Substring 获得高亮】
                        // 判断添加的文本与highText 排除 整个判断
                        var index = DefaultText.IndexOf(hiText, Text.Length, StringComparison.OrdinalIgnoreCase);
                        if (index >= 0)   // 如果找到的是符合要求的 索引
                        {
                            // Taking the text from DefaultText keeps the original casing rather
                            // than the casing of HiText.
                            string lightStr = DefaultText.Substring(index, hiText.Length);   // 截取索引处的与高亮文本长度相等的字符串
                            Inlines.Add(new Run(lightStr) { Background = Brushes.Yellow });  // 将颜色应用于高亮文本
                        }
                    }
                }
            }
            else   // 当高亮内容为空时，文本的内容为原始文本
            {
                // An empty HiText restores the plain original text and drops the runs.
                SetCurrentValue(TextProperty, DefaultText);
            }
        }
    }
}
