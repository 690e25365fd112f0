/*
 * A single subtitle panel that shows the collection held by SubtitleController and hands attendee
 * filtering to that controller through a popup. Typing in the search box resets
 * SubtitleSeachResult, writes the query into every entry and records each entry's match offsets
 * under its list position. The previous and next buttons move the shared cursor one match at a
 * time. They raise OnResetLastKeyWord for the match being left, update the counter label, then
 * raise OnPrevOrNextBtnClick for the new match. This instance handles that last event by scrolling
 * the entry into view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using log4net;

namespace lansaTor.SubtitleModule
{
    /// <summary>
    /// SubtitleWidget.xaml 的交互逻辑
    /// </summary>
    public partial class SubtitleWidget : System.Windows.Controls.UserControl
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(SubtitleWidget));
        private bool allowAutoScroll = true;

        private static SubtitleWidget instance;
        private static readonly object lockObject = new object();

        private static Color BackGroundColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#FDB9B900");

        /// <summary>
        /// Records how the attendee popup was closed, 2 by confirming and 1 by cancelling; the
        /// Closed handler logs it and puts it back to 0.
        /// </summary>
        private int closeType;

        /// <summary>
        /// Private so that GetInstance is the only way in. It hooks the list view to the
        /// controller, shows the controller's collection and subscribes to the static
        /// OnPrevOrNextBtnClick event, which then holds a reference to this instance.
        /// </summary>
        private SubtitleWidget()
        {
            InitializeComponent();
            lansaTor.Controllers.SubtitleController.GetInstance().Attach(SubtitleView);
            SubtitleView.ItemsSource = lansaTor.Controllers.SubtitleController.GetInstance().GetSubtitles();
            GoToBottom.Visibility = Visibility.Collapsed;
            // 单例与程序同生命周期，事件不解除
            OnPrevOrNextBtnClick += BringSeachResultIntoView;
        }

        public static SubtitleWidget GetInstance()
        {
            
            
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new SubtitleWidget();
                    }
                   
                }
            }
            return instance;
        }
        
        private void GoToBottomClick(object sender, MouseButtonEventArgs e)
        {
            // With an empty list there is nothing to scroll to.
            if (SubtitleView.Items.Count > 0)
            {
                SubtitleView.ScrollIntoView(SubtitleView.Items[SubtitleView.Items.Count - 1]);
            }
        }

        private void SubtitleScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Shown while the list is scrolled up from its bottom, hidden at the bottom.
            GoToBottom.Visibility = e.VerticalOffset + e.ViewportHeight < e.ExtentHeight ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// index is the entry's position in the shown list, as recorded by SeachTextChanged.
        /// </summary>
        private void BringSeachResultIntoView(int index, int runIndex)
        {
            if (index < SubtitleView.Items.Count)
            {
                SubtitleView.ScrollIntoView(SubtitleView.Items[index]);
            }
        }

        private void ScrollViewerPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Both events pass the entry's list position and the match's position within that entry's
        /// list, as computed by GetCurrentItemIndex.
        /// </summary>
        public delegate void OnPrevOrNextBtnClickEventHandler(int index, int runIndex);
        public static event OnPrevOrNextBtnClickEventHandler OnPrevOrNextBtnClick;

        public delegate void OnResetLastKeyWordEventHandler(int index, int runIndex);
        public static event OnResetLastKeyWordEventHandler OnResetLastKeyWord;
        /// <summary>
        /// Results are reset, then each entry's SeachText is set and its matches are recorded under
        /// its position in the list, found as HighlightTextblock finds them: ignoring case, without
        /// overlap.
        /// </summary>
        private void SeachTextChanged(object sender, TextChangedEventArgs e)
        {
            var searchStr = SeachTextBox.Text;
            // The reset runs first, so the cursor returns to the first match and the previous
            // query's matches are gone before new ones are recorded.
            SubtitleSeachResult.GetInstance().ResetSeachResult();

            if (String.IsNullOrEmpty(searchStr))
            {
                TextBoxHint.Visibility = Visibility.Visible;
                SubtitleResultLabel.Visibility = Visibility.Collapsed;
            }
            else
            {
                TextBoxHint.Visibility = Visibility.Collapsed;
                SubtitleResultLabel.Visibility = Visibility.Visible;
            }
            List<SubtitleModel> subtitleList = lansaTor.Controllers.SubtitleController.GetInstance().GetSubtitles()
                .OfType<SubtitleModel>().ToList();

            for (int i = 0; i < subtitleList.Count; i++)
            {
                subtitleList[i].SeachText = searchStr;
                // The query is written before this check, so every entry receives it even when the
                // query is empty or the entry has no text.
                if (String.IsNullOrEmpty(searchStr) || String.IsNullOrEmpty(subtitleList[i].SubTitleText)) continue;
                // Regex.Escape makes the query match literally, and successive matches do not
                // overlap: searching "aa" in "aaaa" yields offsets 0 and 2.
                var matches = Regex.Matches(subtitleList[i].SubTitleText, Regex.Escape(searchStr), RegexOptions.IgnoreCase);
                if (matches.Count > 0)
                {
                    SubtitleSeachResult.GetInstance().InsertSeachResultIndexMap(i, matches.Select(m => m.Index).ToList());
                }
            }

            // Queued after the entries' notifications at the same priority, so the label changes
            // with their highlights.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Shows the one-based cursor over the total, for example "1/3"; with no matches it
                // reads "1/0".
                SubtitleResultLabel.Content = (SubtitleSeachResult.GetInstance().CurrentWordIndex + 1).ToString() + "/" + SubtitleSeachResult.GetInstance().SeachResult.ToString();
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Splits allText into runs around each occurrence of seachText, matching case, and appends
        /// them to runs: for "abcab" and "ab" it adds "", "ab", "c", "ab", then a final "". Prefix
        /// and match runs are sized 14, and matches also get white text on a colored background;
        /// the final remainder run gets neither.
        /// </summary>
        private void SeachText(ref ObservableCollection<Run> runs, string allText, string seachText)
        {
            if (seachText == null || seachText == "" || allText == null || allText == "")
                return;

            if (!allText.Contains(seachText))
            {
                return;
            }

            int start = -1;
            do
            {
                start = allText.IndexOf(seachText, 0);

                var runFirstPart = new Run(allText.Substring(0, start));
                runFirstPart.FontSize = 14;

                var runSecondPart = new Run(allText.Substring(start, seachText.Length));
                runSecondPart.FontSize = 14;
                runSecondPart.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                runSecondPart.Background = new SolidColorBrush(Color.FromRgb(253, 185, 185));

                runs.Add(runFirstPart);
                runs.Add(runSecondPart);

                // Drops everything up to the end of this match, so the next IndexOf from 0 finds
                // the following occurrence.
                allText = allText.Substring(start + seachText.Length, allText.Length - (start + seachText.Length));
            } while (allText.Contains(seachText));

            var runThreePart = new Run(allText);
            runs.Add(runThreePart);
        }

        private void ClickSure(object sender, MouseButtonEventArgs e)
        {
            // Set before the popup closes, since the Closed handler logs this value and then
            // clears it.
            closeType = 2;
            Choose_Attendee_Pop.IsOpen = false;
            lansaTor.Controllers.SubtitleController.GetInstance().Filter();
        }

        private void ClickCancel(object sender, MouseButtonEventArgs e)
        {
            closeType = 1;
            Choose_Attendee_Pop.IsOpen = false;
            lansaTor.Controllers.SubtitleController.GetInstance().ClearFilter();
        }

        private void FilterSubtitle(object sender, RoutedEventArgs e)
        {

            // Marks the event handled so it does not route further up the element tree.
            e.Handled = true;
            Choose_Attendee_Pop.IsOpen = true;
            lansaTor.Controllers.SubtitleController.GetInstance().FilterAttendee(ListViewAttendee);
        }

        private void ClickItem(object sender, MouseButtonEventArgs e)
        {
            _log.Debug($"选中的参会人：{((Border)sender).Tag}");
            // Tag carries the attendee's accountId from the template binding.
            lansaTor.Controllers.SubtitleController.GetInstance().UpdateFilter(ListViewAttendee, ((Border)sender).Tag.ToString());
        }

        private void Choose_Attendee_Pop_Closed(object sender, EventArgs e)
        {
            _log.Debug($"关闭筛选框：{closeType}");
            closeType = 0;
        }

        private void ClickClear(object sender, RoutedEventArgs e)
        {
            SeachTextBox.Text = "";
        }

        private void PrevButtonClick(object sender, RoutedEventArgs e)
        {
            // At the first match there is nothing earlier; this also returns when there are no
            // results.
            if(SubtitleSeachResult.GetInstance().CurrentWordIndex <= 0)
            {
                return;
            }

            var runIndex = 0;
            var index = 0;
            // Looked up before the cursor moves, so OnResetLastKeyWord gets the match being left;
            // the lookup is repeated after the move for the new match.
            index = SubtitleSeachResult.GetInstance().GetCurrentItemIndex(ref runIndex);
            OnResetLastKeyWord?.Invoke(index, runIndex);
            SubtitleSeachResult.GetInstance().CurrentWordIndex--;
            SubtitleResultLabel.Content 
                = (SubtitleSeachResult.GetInstance().CurrentWordIndex + 1).ToString()
                + "/" + SubtitleSeachResult.GetInstance().SeachResult.ToString();
            index = SubtitleSeachResult.GetInstance().GetCurrentItemIndex(ref runIndex);
            OnPrevOrNextBtnClick?.Invoke(index, runIndex);
        }

        private void NextButtonClick(object sender, RoutedEventArgs e)
        {
            // Stops when the cursor is on the last match: with 3 matches and the cursor at 2, 3 <=
            // 3. With no matches, 0 <= 1 also returns.
            if(SubtitleSeachResult.GetInstance().SeachResult <= SubtitleSeachResult.GetInstance().CurrentWordIndex + 1)
            {
                return;
            }
            var runIndex = 0;
            var index = 0;
            index = SubtitleSeachResult.GetInstance().GetCurrentItemIndex(ref runIndex);
            OnResetLastKeyWord?.Invoke(index, runIndex);
            SubtitleSeachResult.GetInstance().CurrentWordIndex++;
            SubtitleResultLabel.Content
                = (SubtitleSeachResult.GetInstance().CurrentWordIndex + 1).ToString()
                + "/" + SubtitleSeachResult.GetInstance().SeachResult.ToString();
            index = SubtitleSeachResult.GetInstance().GetCurrentItemIndex(ref runIndex);
            OnPrevOrNextBtnClick?.Invoke(index, runIndex);
        }
    }
}
