/*
 * Shows one speaker's live caption strip: the transcribed original text and a translation that is
 * revealed fragment by fragment. Update takes each transcription message. It swaps the previous
 * provisional (type "1") original text for the new one, splits the translation into fragments and
 * queues them in pending lists, which a repeating timer appends to the display one per tick on the
 * UI thread. A one-shot 5-second timer is restarted on every Update and raises TriggerRemoveItem
 * if no message follows. Font sizes, heights and visibility are recomputed from GlobalMeetingInfo
 * when the strip loads and on internal events, and size-changed handlers grow the viewers and
 * halve text once it reaches ten rows.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using lansaTor.Models;
using System.Threading;
using System.Timers;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using log4net;
using Timer = System.Timers.Timer;

namespace lansaTor.SubtitleModule
{
    /// <summary>
    /// CaptionItem.xaml 的交互逻辑
    /// </summary>
    public sealed partial class CaptionItem : UserControl, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Owning window; the number of children in its CaptionItemPanel decides whether this strip
        /// is the only one (and may use two rows) or shares the panel (one row per viewer).
        /// </summary>
        private readonly CaptionWindow _captionWindow;

        //原文语言颜色
        private static readonly Color OriginLangColor = (Color)ColorConverter.ConvertFromString("#75FFFFFF");
        /// <summary>
        /// Shared by every strip. The original colour has alpha 0x75 and the translation colour
        /// 0xDB, so original text is drawn dimmer than translated text over the same white.
        /// </summary>
        private static readonly SolidColorBrush OriginLangBrush = new SolidColorBrush(OriginLangColor);
        //译文语言颜色
        private static readonly Color TranslateLangColor = (Color)ColorConverter.ConvertFromString("#DBFFFFFF");
        private static readonly SolidColorBrush TranslateLangBrush = new SolidColorBrush(TranslateLangColor);

        /// <summary>
        /// Raised by the FirstName and HeadColor setters so the XAML bindings, which resolve
        /// against this control because DataContext is itself, refresh.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Language of the last translation received; a change resets every translation queue, and
        /// RegexString uses it to choose how text is split.
        /// </summary>
        private String _language;
        /// <summary>
        /// Matched against UserNameChanged events and passed to TriggerRemoveItem when the strip
        /// goes idle.
        /// </summary>
        public String AccountId; //与人员相关联

        private string _firstName;
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                // Equal values return early so no change notification is raised.
                if (_firstName == value)
                    return;
                _firstName = value;
                OnPropertyChanged();
            }
        }

        private string _headColor;
        public string HeadColor
        {
            get { return _headColor; }
            set
            {
                if (_headColor == value)
                    return;
                _headColor = value;
                OnPropertyChanged();
            }
        }

        private static readonly log4net.ILog Log = LogManager.GetLogger(typeof(CaptionItem));

        /// <summary>
        /// Translation fragments from the latest provisional result that are queued but not yet
        /// shown.
        /// </summary>
        private readonly List<string> _tempTranslate = new List<string>();
        /// <summary>
        /// Fragments from final results that are queued but not yet shown; the timer drains these
        /// before any provisional ones.
        /// </summary>
        private readonly List<string> _finalTranslate = new List<string>();
        /// <summary>
        /// Provisional fragments already appended to TranslateContent, kept so their characters can
        /// be cut off the end of the text when a newer result replaces them.
        /// </summary>
        private readonly List<string> _tempString = new List<string>();

        public CaptionItem(CaptionWindow captionWindow)
        {
            _captionWindow = captionWindow;
            // Set before InitializeComponent so bindings created while the XAML loads already see
            // this control's properties.
            DataContext = this;
            InitializeComponent();

            Loaded += ItemLoaded;
            Unloaded += ItemUnLoaded;
        }

        private void ItemUnLoaded(object sender, RoutedEventArgs e)
        {
            Log.Debug($"发言人：{AccountId}，ItemUnLoaded");
            // Unsubscribing from the static InternalEvents stops an unloaded strip from reacting
            // to later broadcasts.
            InternalEvents.UpdateCaptionItem -= UpdateCaptionItemEvent;
            InternalEvents.UserNameChanged -= InternalEvents_UserNameChanged;
            InternalEvents.CaptionTextSizeChange -= InternalEvents_CaptionTextSizeChange;

            // The panel's child count has changed, so the remaining strips are asked to restyle,
            // since their first-strip layout depends on it.
            InternalEvents.TriggerUpdateCaptionItem();
        }

        private void ItemLoaded(object sender, RoutedEventArgs e)
        {
            Log.Debug($"发言人：{AccountId}，ItemLoaded");
            UpdateCaptionStyle();
            InternalEvents.UpdateCaptionItem += UpdateCaptionItemEvent;
            InternalEvents.UserNameChanged += InternalEvents_UserNameChanged;
            InternalEvents.CaptionTextSizeChange += InternalEvents_CaptionTextSizeChange;

            // Broadcast after subscribing so every loaded strip, this one included, recomputes its
            // layout for the new child count.
            InternalEvents.TriggerUpdateCaptionItem();
        }

        private void InternalEvents_CaptionTextSizeChange()
        {
            // Invoke blocks the raising thread until the restyle has run on the UI thread;
            // UpdateCaptionItemEvent uses InvokeAsync instead and only queues the work.
            Dispatcher.Invoke(UpdateCaptionStyle);
        }

        private void InternalEvents_UserNameChanged(string accountId, string name)
        {
            //遍历当前所有字幕条，若accountId相同则更新字幕条的头像
            Dispatcher.Invoke(() =>
            {
                // Only a non-empty id equal to this strip's AccountId with a non-empty name
                // updates the avatar text; names of two or more characters go through
                // StringUtil.GetSubStringName first.
                if (!string.IsNullOrEmpty(accountId) && AccountId == accountId && !string.IsNullOrEmpty(name))
                {
                    FirstName = name.Length >= 2 ? StringUtil.GetSubStringName(name) : name;
                }
            });
        }

        private void UpdateCaptionItemEvent()
        {
            Dispatcher.InvokeAsync(UpdateCaptionStyle);
        }

        private void UpdateCaptionStyle()
        {
            //默认第一行显示原文或第二行显示原文
            //更新顶部边框
            var str = "示例文本Agj1";
            // Gives the current text size, the avatar text size and the avatar diameter
            // (HeadBorderSize), which is also used as the row height everywhere below.
            var textSize = lansaTor.Controllers.GlobalMeetingInfo.CaptionTextSize;
            double textSizeHeight = GetTextBlockHeight(str, textSize.CaptionTextSize, textSize.HeadBorderSize);
            // Centres one text row against the avatar: with a 40 px avatar and 30 px measured
            // text, the top margin is (40 - 30) * 0.5 = 5.
            if (textSize.HeadBorderSize > textSizeHeight)
            {
                OriginalScrollViewer.Margin = new Thickness(0, (textSize.HeadBorderSize - textSizeHeight) * 0.5, 0, 0);
                TranslateScrollViewer.Margin = new Thickness(0, (textSize.HeadBorderSize - textSizeHeight) * 0.5, 0, 0);
            }

            FirstNameTextBlock.FontSize = textSize.HeadTextSize;
            FirstNameBorder.Width = textSize.HeadBorderSize;
            FirstNameBorder.Height = textSize.HeadBorderSize;
            // A corner radius of half the width turns the square border into a circle.
            FirstNameBorder.CornerRadius = new CornerRadius(textSize.HeadBorderSize * 0.5);

            OriginalContent.FontSize = textSize.CaptionTextSize;
            TranslateContent.FontSize = textSize.CaptionTextSize;
            // LineHeight equals the avatar diameter, so each text row lines up with the avatar
            // row.
            OriginalContent.LineHeight = textSize.HeadBorderSize;
            TranslateContent.LineHeight = textSize.HeadBorderSize;

            // Defaults before the cases below: one row for the original, two for the translation.
            _originalHeight = textSize.HeadBorderSize;
            _translateHeight = textSize.HeadBorderSize * 2;
            TranslateScrollViewer.Visibility = Visibility.Visible;
            OriginalScrollViewer.Visibility = Visibility.Visible;

            OriginalContent.Foreground = OriginLangBrush;
            // With translation off ("不翻译"), only the original is shown, and a sole strip draws it
            // in the brighter brush over two rows. Otherwise the translation-display flag decides
            // between showing both viewers and showing only the translation.
            if (lansaTor.Controllers.GlobalMeetingInfo.IsShowCaptionTranslate)
            {
                //双语
                if (lansaTor.Controllers.GlobalMeetingInfo.CurrentTranslateLang?.value == "不翻译")
                {
                    //单语
                    TranslateScrollViewer.Visibility = Visibility.Collapsed;
                    OriginalScrollViewer.Visibility = Visibility.Visible;

                    //首个字幕条时原文为第二行则需要调整为两行，否则只有一行
                    if (_captionWindow?.CaptionItemPanel.Children.Count == 1)
                    {
                        OriginalContent.Foreground = TranslateLangBrush;
                        _originalHeight = textSize.HeadBorderSize * 2;
                    }
                }
                else
                {
                    TranslateScrollViewer.Visibility = Visibility.Visible;
                    OriginalScrollViewer.Visibility = Visibility.Visible;
                    OriginalContent.Foreground = OriginLangBrush;
                }
            }
            else
            {
                //只保留原文或只保留译文
                if (lansaTor.Controllers.GlobalMeetingInfo.CurrentTranslateLang?.value == "不翻译")
                {
                    //原文
                    TranslateScrollViewer.Visibility = Visibility.Collapsed;
                    OriginalScrollViewer.Visibility = Visibility.Visible;

                    //首个字幕条时原文为第二行则需要调整为两行，否则只有一行
                    if (_captionWindow.CaptionItemPanel.Children.Count == 1)
                    {
                        OriginalContent.Foreground = TranslateLangBrush;
                        _originalHeight = textSize.HeadBorderSize * 2;
                    }
                }
                else
                {
                    TranslateScrollViewer.Visibility = Visibility.Visible;
                    OriginalScrollViewer.Visibility = Visibility.Collapsed;
                }
            }
            
            //前面有条数的话字幕条第二行为原文或译文
            if (_captionWindow?.CaptionItemPanel.Children.Count > 1)
            {
                _originalHeight = textSize.HeadBorderSize;
                _translateHeight = textSize.HeadBorderSize;
            }
            // A viewer whose current height is at most one row stays at one row (e.g. ActualHeight
            // 0 on first layout); taller ones snap to the target height. The size-changed handlers
            // grow them later as text arrives.
            OriginalScrollViewer.Height = OriginalScrollViewer.ActualHeight <= textSize.HeadBorderSize ? textSize.HeadBorderSize : _originalHeight;
            TranslateScrollViewer.Height = TranslateScrollViewer.ActualHeight <= textSize.HeadBorderSize ? textSize.HeadBorderSize : _translateHeight;
            // Keeps the newest line in view after the heights change.
            OriginalScrollViewer.ScrollToBottom();
            TranslateScrollViewer.ScrollToBottom();
        }

        /// <summary>
        /// The TextBlock is never added to the visual tree; measuring it with unbounded space gives
        /// its natural single-line height in DesiredSize.
        /// </summary>
        private double GetTextBlockHeight(string text, double fontSize, int lineHeight)
        {
            // 创建一个临时的 TextBlock 控件来测量文本高度
            var textBlock = new TextBlock
            {
                Text = text,
                FontSize = fontSize
            };

            // 测量文本高度
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // 返回文本高度
            return textBlock.DesiredSize.Height;
        }

        /// <summary>
        /// Updates touch WPF elements directly, so callers must run on the dispatcher thread.
        /// Stopping and recreating the 5 s timer after each message means removal happens only
        /// after 5 s without any message.
        /// </summary>
        public void Update(TransResultMessage transResultMessage)
        {
            UpdateOriginal(transResultMessage);
            UpdateTranslate(transResultMessage);
            StopTimer();
            StartTimer();
        }

        private void UpdateOriginal(TransResultMessage transResultMessage)
        {
            // Provisional text replaces the previous provisional text. If "Hi " is committed and
            // "wor" arrives, the text becomes "Hi wor" with count 3; then "world" strips 3 chars,
            // giving "Hi world" with count 5; a final "world." strips 5, giving "Hi world.", and
            // resets the count to 0.
            if (transResultMessage.body.trans_result.type == "1")
            {
                //临时结果
                var text = OriginalContent.Text;
                if (!string.IsNullOrEmpty(text) && _lastOriLastTempCount > 0)
                {
                    // If the text is shorter than the tracked count (for example after
                    // OriginalSizeChanged halved it), the whole text is dropped rather than
                    // calling Substring with a negative length.
                    var newText = text.Length - _lastOriLastTempCount > 0
                        ? text.Substring(0, text.Length - _lastOriLastTempCount)
                        : "";
                    OriginalContent.Text = newText + transResultMessage.body.trans_result.original;
                }
                else
                {
                    OriginalContent.Text += transResultMessage.body.trans_result.original;
                }

                _lastOriLastTempCount = transResultMessage.body.trans_result.original.Length;
            }
            else
            {
                //最终结果
                var text = OriginalContent.Text;
                if (!string.IsNullOrEmpty(text) && _lastOriLastTempCount > 0)
                {
                    var newText = text.Length - _lastOriLastTempCount > 0
                        ? text.Substring(0, text.Length - _lastOriLastTempCount)
                        : "";
                    OriginalContent.Text = newText + transResultMessage.body.trans_result.original;
                }
                else
                {
                    OriginalContent.Text += transResultMessage.body.trans_result.original;
                }

                // Zero marks the final text as committed, so the next message appends instead of
                // replacing.
                _lastOriLastTempCount = 0;
            }
        }

        private void UpdateTranslate(TransResultMessage transResultMessage)
        {
            string finalResult = "";
            var translations = transResultMessage.body.trans_result.translation;
            if (translations != null && translations.Count > 0)
            {
                // Only the first translation entry is used; its language decides whether the
                // queues are reset below.
                finalResult = translations[0]?.content;

                var lang = translations[0].lang;
                // A language change discards the shown text and all queued fragments, because
                // fragment counts in one language cannot be matched against another.
                if (lang != _language)
                {
                    _language = lang;
                    StopTranslateTimer();
                    TranslateContent.Text = "";
                    _tempString.Clear();
                    _tempTranslate.Clear();
                    _finalTranslate.Clear();
                }
            }

            //转写结果不是最终结果，使用临时结果
            //防止最后一个临时结果没有变为最终结果 只能等timer消失或者检测到5s没有拿到结果
            if (string.IsNullOrEmpty(finalResult))
            {
                return;
            }

            // Fragment lists are compared by count against _tempString, assuming the new result
            // starts with the fragments already shown.
            var regString = RegexString(finalResult).ToList();

            if (transResultMessage.body.trans_result.type == "1")
            {
                // While final fragments are still queued, provisional results are ignored so they
                // cannot interleave with final text.
                if (_finalTranslate.Count > 0)
                    return;
                if (_tempString.Count > 0)
                {
                    var text = TranslateContent.Text;
                    StopTranslateTimer();
                    if (!string.IsNullOrEmpty(text))
                    {
                        // With a longer result, the fragments already shown are skipped and only
                        // the rest is queued. For example, shown ["I"," ","am"] and new ["I","
                        // ","am"," ","here"] queue [" ","here"].
                        if (_tempString.Count < regString.Count)
                        {
                            for (var i = 0; i < _tempString.Count; i++)
                            {
                                regString.RemoveAt(0);
                            }
                            _tempTranslate.Clear();
                            _tempTranslate.AddRange(regString);
                            UpdateTranslateTimer();
                        }
                        else
                        {
                            // A result that is not longer replaces the shown provisional
                            // characters at the end of the text with the whole new result at once.
                            StringBuilder sb = new StringBuilder();
                            foreach (var tempStr in _tempString)
                            {
                                sb.Append(tempStr);
                            }
                            var newText = text.Length - sb.ToString().Length > 0
                                ? text.Substring(0, text.Length - sb.ToString().Length)
                                : "";
                            _tempString.Clear();
                            _tempTranslate.Clear();
                            TranslateContent.Text = newText + finalResult;
                        }
                    }
                }
                else if(_tempString.Count == 0)
                {
                    // Nothing provisional is shown yet, so the pending provisional queue is
                    // replaced by the newest fragments.
                    _tempTranslate.Clear();
                    _tempTranslate.AddRange(regString);
                    UpdateTranslateTimer();
                }
            }
            else
            {
                var text = TranslateContent.Text;
                if (!string.IsNullOrEmpty(text))
                {
                    StopTranslateTimer();
                    if (_finalTranslate.Count > 0)
                    {
                        // Final fragments are still queued, so the new ones join the end of that
                        // queue.
                        _finalTranslate.AddRange(regString);
                        UpdateTranslateTimer();
                    }
                    else if (_tempString.Count > 0)
                    {
                        if (_tempString.Count < regString.Count)
                        {
                            // Cuts the shown provisional characters off the end and puts the first
                            // N final fragments in their place at once, where N is how many were
                            // shown; the remaining final fragments are queued.
                            StringBuilder sb = new StringBuilder();
                            foreach (var tempStr in _tempString)
                            {
                                sb.Append(tempStr);
                            }
                            StringBuilder sb1 = new StringBuilder();
                            for (int i = 0; i < _tempString.Count; i++)
                            {
                                sb1.Append(regString[i]);
                            }
                            var newText = text.Length - sb.ToString().Length > 0
                                ? text.Substring(0, text.Length - sb.ToString().Length)
                                : "";
                            TranslateContent.Text = newText + sb1;
                            for (int i = 0; i < _tempString.Count; i++)
                            {
                                regString.RemoveAt(0);
                            }
                            _tempString.Clear();
                            _tempTranslate.Clear();
                            _finalTranslate.AddRange(regString);
                            UpdateTranslateTimer();
                        }
                        else
                        {
                            // A final result no longer than what was shown replaces the
                            // provisional characters with the full final text, and every queue is
                            // emptied.
                            StringBuilder sb = new StringBuilder();
                            foreach (var tempStr in _tempString)
                            {
                                sb.Append(tempStr);
                            }
                            var newText = text.Length - sb.ToString().Length > 0
                                ? text.Substring(0, text.Length - sb.ToString().Length)
                                : "";
                            TranslateContent.Text = newText + finalResult;
                            _tempString.Clear();
                            _tempTranslate.Clear();
                            _finalTranslate.Clear();
                        }
                    }
                    else //存储的临时内容和最终内容成功匹配
                    {
                        _tempString.Clear();
                        _tempTranslate.Clear();
                        _finalTranslate.AddRange(regString);
                        UpdateTranslateTimer();
                    }
                }
                else
                {
                    // Empty display: all final fragments are queued, and any provisional state is
                    // discarded.
                    StopTranslateTimer();
                    _tempString.Clear();
                    _tempTranslate.Clear();
                    _finalTranslate.AddRange(regString);
                    UpdateTranslateTimer();
                }
            }
        }

        /// <summary>
        /// Counts every queued fragment, final and provisional, to pace the reveal.
        /// </summary>
        private void UpdateTranslateTimer()
        {
            var translate = new List<string>();
            translate.AddRange(_finalTranslate);
            translate.AddRange(_tempTranslate);
            // 待显示片段越多，刷新越快
            var factor = translate.Count / 20 < 1 ? 1d : translate.Count * 0.05;
            var speed = (Math.Log(factor) + 1) * 10;
            var interval = 1000 / speed;
            StopTranslateTimer();
            StartTranslateTimer(interval);
        }

        private void StartTranslateTimer(double interval)
        {
            // A new timer is built on every start. AutoReset makes it tick on a thread-pool thread
            // until the queues are empty.
            _timer1 = new Timer();
            _timer1.Interval = interval;
            _timer1.AutoReset = true;
            _timer1.Elapsed += TranslateTimer_Elapsed;
            _timer1.Start();
        }

        private void StopTranslateTimer()
        {
            // The handler is detached before disposal so a tick already queued cannot reach this
            // strip's queues through this timer.
            if (_timer1 != null)
            {
                _timer1.Stop();
                _timer1.Elapsed -= TranslateTimer_Elapsed;
                _timer1.Dispose();
            }
        }

        private void TranslateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Each tick shows one fragment, final ones first. A provisional fragment is also
            // recorded in _tempString so a later result can cut it off again. Remove with element
            // [0] removes the first equal item, which is that same index-0 entry.
            Dispatcher.Invoke(() =>
            {
                if (_finalTranslate.Count > 0)
                {
                    TranslateContent.Text += _finalTranslate[0];
                    _finalTranslate.Remove(_finalTranslate[0]);
                }
                else if (_tempTranslate.Count > 0)
                {
                    _tempString.Add(_tempTranslate[0]);
                    TranslateContent.Text += _tempTranslate[0];
                    _tempTranslate.Remove(_tempTranslate[0]);
                }
                else
                {
                    // Nothing left to show, so the repeating timer is stopped from inside its own
                    // callback.
                    StopTranslateTimer();
                }
            });
        }

        /// <summary>
        /// 将文本拆分为逐个显示的片段
        /// </summary>
        private String[] RegexString(string data)
        {
            if (IsChj(_language))
            {
                // For cn/ja/ko, each run of ASCII letters or digits is one fragment, and every
                // other character is its own; "你好AB1" yields "你", "好", "AB1".
                return Regex.Matches(data, "([a-zA-Z0-9]+)|[^a-zA-Z0-9]", RegexOptions.IgnoreCase).Select(m => m.Value)
                    .ToArray();
            }
            else
            {
                var arreng = Regex.Split(data, @"\s");
                List<string> result = new List<string>();
                foreach (var str in arreng)
                {
                    result.Add(str);
                    result.Add(" ");
                }
                // Split always returns at least one element, so the list has at least two entries
                // and dropping the trailing space is always possible.
                result.RemoveAt(result.Count - 1);
                return result.ToArray();
            }
        }

        private bool IsChj(string lang)
        {
            // Exact, case-sensitive comparison; only "cn", "ja" and "ko" use per-character
            // splitting.
            return lang.Equals("cn") || lang.Equals("ja") || lang.Equals("ko");
        }

        /// <summary>
        /// The setters raise change notifications, so the bound avatar colour and text refresh
        /// immediately.
        /// </summary>
        public void UpdateUser(Attendee attendee)
        {
            AccountId = attendee.accountId;
            HeadColor = attendee.HeaderColor;
            FirstName = attendee.FirstName;
        }

        public void Dispose()
        {
            Log.Debug($"发言人：{AccountId}，释放字幕条");
            // Stops both timers so neither can fire after disposal.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Length of the provisional original text currently at the end of OriginalContent; 0 means
        /// none is shown.
        /// </summary>
        private int _lastOriLastTempCount;

        private void Dispose(bool update)
        {
            // Reached only from Dispose(); it stops the inactivity timer and the reveal timer.
            StopTimer();
            StopTranslateTimer();
        }

        #region 字幕条滚条部分

        private void StopTimer()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Dispose();
            }
        }

        private void StartTimer()
        {
            _timer = new Timer();
            _timer.Interval = 5000; //指示检查转写最后拿到时间有没有超过5s，超过则清理掉
            // One-shot, unlike the reveal timer; Update recreates it for each message.
            _timer.AutoReset = false;
            _timer.Elapsed += Timer_Elapsed;
            _timer.Start();
        }

        private Timer _timer; //主动更新定时器
        private Timer _timer1; //译文文字刷新定时器

        /// <summary>
        /// Runs on a timer thread and touches no UI; the removal itself is left to
        /// TriggerRemoveItem's handlers.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Log.Debug($"发言人：{AccountId}，5s没有更新转写内容了");
            InternalEvents.TriggerRemoveItem(AccountId);
        }
        #endregion

        /// <summary>
        /// Target heights set by UpdateCaptionStyle; the size-changed handlers snap the viewers to
        /// them once the content reaches them.
        /// </summary>
        private double _originalHeight; //原文滚动块的高度
        private double _translateHeight; //译文滚动块的高度

        private void TranslateSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Grows the viewer to its target only when the content is at least that tall and the
            // height differs, so repeated size events do not reassign the same value.
            if (
                TranslateContent.ActualHeight >= _translateHeight
                && TranslateScrollViewer.Height != _translateHeight
            )
            {
                TranslateScrollViewer.Height = _translateHeight;
            }

            // At ten rows of content the text keeps only its second half. With 30 px rows the cut
            // happens at 300 px; a 201-character text becomes Substring(100), the last 101
            // characters.
            if (TranslateContent.ActualHeight >= GlobalMeetingInfo.CaptionTextSize.HeadBorderSize * 10)
            {
                var text = TranslateContent.Text;
                if (!string.IsNullOrEmpty(text))
                {
                    var newText = text.Substring(text.Length / 2);
                    TranslateContent.Text = newText;
                    Log.Debug($"译文高度大于10行，切割掉一半的长度，原文：{text}，切割后的文字{newText}");
                }
            }
        }

        private void OriginalSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Same growth rule as TranslateSizeChanged, applied to the original viewer.
            if (OriginalContent.ActualHeight >= _originalHeight
                  && OriginalScrollViewer.Height != _originalHeight
               )
            {
                OriginalScrollViewer.Height = _originalHeight;
            }

            // Same ten-row cut as the translation: the original text keeps its later half.
            if (OriginalContent.ActualHeight >= GlobalMeetingInfo.CaptionTextSize.HeadBorderSize * 10)
            {
                var text = OriginalContent.Text;
                if (!string.IsNullOrEmpty(text))
                {
                    var newText = text.Substring(text.Length / 2);
                    OriginalContent.Text = newText;
                    Log.Debug($"原文文高度大于10行，切割掉一半的长度，原文：{text}，切割后的文字{newText}");
                }
            }
        }
    }
}
