/*
 * Builds live subtitle paragraphs from transcription messages, one open paragraph per speaker. A
 * segment flag either extends that paragraph or closes it and starts a new one. Each paragraph
 * records the speaker's truncated name, colour, time and translations into languages other than
 * the meeting's own. The controller also keeps a set of selected account ids for a filter panel:
 * FilterAttendee fills the panel, UpdateFilter toggles a selection, and Filter or ClearFilter
 * rebinds the attached subtitle view to the filtered or full list. Attendee data and subtitle
 * lists are read and written under two static reader-writer locks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using lansaTor.Models;
using lansaTor.SubtitleModule;
using log4net;

namespace lansaTor.Controllers
{
    public class SubtitleController
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(SubtitleController));
        /// <summary>
        /// Lazily created single instance. The constructor is private, so GetInstance is the only
        /// way to get it.
        /// </summary>
        private static SubtitleController instance;
        private ItemsControl subtitleView;

        // 使用双检锁来保证线程安全, 线程同步的数据写保护
        private static readonly object lockObject = new object();

        /// <summary>
        /// Double-checked: the lock is taken only while no instance exists yet.
        /// </summary>
        public static SubtitleController GetInstance()
        {
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new SubtitleController();
                    }
                }
            }

            return instance;
        }

        // 会议所有参会人员
        public List<Attendee> attendees = new();

        /// <summary>
        /// Account ids chosen in the filter panel. Empty means no filter, and every subtitle is
        /// shown.
        /// </summary>
        private List<string> targetAds = new();

        /// <summary>
        /// The subset of subtitles whose speaker is in targetAds. Filter rebuilds it, and new
        /// paragraphs are appended to it as they arrive.
        /// </summary>
        private List<SubtitleModel> filterSubtitles = new();
        /// <summary>
        /// Copies of the attendees bound to the filter panel, so toggling Checked does not change
        /// the shared attendees list.
        /// </summary>
        private List<Attendee> attendeeList = new();

        //记录有转写内容后继续接收到下一个段位就继续合并。用于先收到结束后收到开始走的情况
        private List<long> tempAids = new();

        /// <summary>
        /// Static locks. attendeesLock covers attendees and subtitleLock covers the subtitle lists,
        /// across all threads.
        /// </summary>
        private static readonly ReaderWriterLockSlim attendeesLock = new ReaderWriterLockSlim();
        private static readonly ReaderWriterLockSlim subtitleLock = new ReaderWriterLockSlim();

        private SubtitleController()
        {
        }

        /// <summary>
        /// Filter and ClearFilter use subtitleView without a null check, so Attach must run before
        /// them. The parse path checks for null.
        /// </summary>
        internal void Attach(ItemsControl subtitleView)
        {
            this.subtitleView = subtitleView;
        }

        /// <summary>
        /// nextSegment 0 appends to the speaker's open paragraph, or creates one. 1 closes the open
        /// paragraph and always starts a new one. Other values change nothing.
        /// </summary>
        internal void ParseOneTransResultMessage(TransResultMessage message, List<SubtitleModel> transResultMessages)
        {
            TransResult transResult = message.body.trans_result!;
            int segStatus = transResult.nextSegment;
            var accountId = message.aid;

            attendeesLock.EnterReadLock();
            // Takes the first attendee with this account id. The read lock is released before any
            // add below.
            Attendee? item = attendees.Where(item => item.accountId == accountId).FirstOrDefault();
            attendeesLock.ExitReadLock();

            //实际上在加入会议的时候已经把所有参会人加入到了attendees里面，但有可能出现延迟或者建连时有消息进来这里还没插入。所以代码还是要写，影响不大
            if (item == null)
            {
                // Falls back to the meeting's attendee record and caches it, so later messages
                // from this speaker are found in attendees.
                item = GlobalMeetingInfo.Meeting!.GetAttendeeByAccountId(accountId);
                attendeesLock.EnterWriteLock();
                attendees.Add(item);
                attendeesLock.ExitWriteLock();
                _log.Debug($"解析转写：第一次收到\"{item.name}\"的转写结果");
            }

            // 查找该account的最后一条未结束的字幕
            subtitleLock.EnterReadLock();
            // The open paragraph is the first entry for this account whose FinalFlag is still
            // false.
            SubtitleModel? SubtitleModel = transResultMessages.Where(item => item.AccountId == accountId && item.FinalFlag == false).FirstOrDefault();
            subtitleLock.ExitReadLock();
            // 不再分段,无论有没有都追加
            if (segStatus == 0)
            {
                // Segment 0 with an open paragraph: the text is added to it in place, and the view
                // is not refreshed here.
                if (SubtitleModel != null)
                {
                    //不分段，这段加到上一个段落后面
                    _log.Debug($"解析转写：不分段");
                    AppendTransText(ref SubtitleModel, transResult);
                }
                else
                {
                    //不分段：这段新加的段落。发完开始后的情况
                    SubtitleModel = new SubtitleModel();
                    SubtitleModel.SubtitileVisible = Visibility.Visible;
                    SubtitleModel.HighLightVisibility = Visibility.Hidden;
                    // Names longer than 16 characters are cut. Example: a 20-character name
                    // becomes its first 16 characters plus "...".
                    SubtitleModel.FullName = message.name.Length > 16 ? message.name.Substring(0, 16) + "..." : message.name;
                    SubtitleModel.HeaderColor = item.HeaderColor;
                    // The avatar letter is the first character of the possibly truncated name.
                    SubtitleModel.FirstName = SubtitleModel.FullName.Substring(0, 1);
                    SubtitleModel.AccountId = message.aid;
                    AppendTransText(ref SubtitleModel, transResult);
                    string timeString = getCurrentChinaFormatTimeString();
                    SubtitleModel.DateString = timeString;
                    subtitleLock.EnterWriteLock();
                    transResultMessages.Add(SubtitleModel);

                    // A new paragraph from a selected speaker is also added to filterSubtitles, so
                    // a filtered view stays current without rerunning Filter.
                    if (targetAds.Count > 0 && targetAds.Contains(accountId))
                    {
                        filterSubtitles.Add(SubtitleModel);
                    }
                    subtitleLock.ExitWriteLock();

                    //更新UI
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _log.Debug($"解析转写：分段");
                        // A plain List raises no change notifications, so the bound view is
                        // re-read with Refresh. Invoke waits for the UI thread.
                        if (subtitleView != null)
                        {
                            subtitleView.Items.Refresh();
                        }
                    });
                }
            }
            //如果需要分段
            else if (segStatus == 1)
            { // 1: 新段落开始，当前段落翻译完成，not interactive
                                                   //将仅仅最后一条带游标的文本替换并分段生成新段落
                if (SubtitleModel != null)
                {
                    // Closing the open paragraph clears its highlight text and marks it final, so
                    // the next lookup no longer finds it.
                    SubtitleModel.ContentText = "";
                    //已经结束的内容
                    SubtitleModel.FinalFlag = true;

                    // A closed paragraph with no transcribed text is removed rather than kept as
                    // an empty row.
                    if (SubtitleModel.SubTitleText == null || SubtitleModel.SubTitleText == "")
                    {
                        _log.Debug($"解析转写：删除空段");
                        subtitleLock.EnterWriteLock();
                        transResultMessages.Remove(SubtitleModel);
                        subtitleLock.ExitWriteLock();

                        //更新UI
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (subtitleView != null)
                            {
                                subtitleView.Items.Refresh();
                            }
                        });
                    }
                }

                // After a segment-1 message a new open paragraph is always created, filled with
                // this message's text.
                SubtitleModel = new SubtitleModel();
                SubtitleModel.SubtitileVisible = Visibility.Visible;
                SubtitleModel.HighLightVisibility = Visibility.Hidden;
                SubtitleModel.FullName = message.name.Length > 16 ? message.name.Substring(0, 16) + "..." : message.name;
                SubtitleModel.FirstName = SubtitleModel.FullName.Substring(0, 1);
                SubtitleModel.AccountId = message.aid;
                SubtitleModel.HeaderColor = item.HeaderColor;
                AppendTransText(ref SubtitleModel, transResult);
                string timeString = getCurrentChinaFormatTimeString();
                SubtitleModel.DateString = timeString;
                subtitleLock.EnterWriteLock();
                transResultMessages.Add(SubtitleModel);

                if (targetAds.Count > 0 && targetAds.Contains(accountId))
                {
                    filterSubtitles.Add(SubtitleModel);
                }
                subtitleLock.ExitWriteLock();

                //更新UI
                _log.Debug($"解析转写：分段11");
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (subtitleView != null)
                    {
                        subtitleView.Items.Refresh();
                    }
                });
            }
        }

        /// <summary>
        /// The lock covers only the choice of list. The caller gets the live list itself, not a
        /// copy.
        /// </summary>
        internal List<SubtitleModel> GetSubtitles()
        {
            try
            {
                //业务书上通过过滤列表，显示字幕里层队列的所有内容
                subtitleLock.EnterReadLock();
                if (targetAds.Count > 0)
                {
                    return filterSubtitles;
                }
                else
                {
                    return GlobalMeetingInfo.TransResultMessages;
                }
            }
            finally
            {
                subtitleLock.ExitReadLock();
            }
        }

        private string getCurrentChinaFormatTimeString()
        {
            //获取当前北京时间的DateTime三步
            DateTime utcNow = DateTime.UtcNow;
            // "China Standard Time" is the Windows zone id for UTC+8. Example: 02:15:30 UTC gives
            // "10:15:30" in 24-hour form.
            TimeZoneInfo chinaTimeZone = TimeZoneInfo.FindSystemTimeZoneById("China Standard Time");
            DateTime chinaTime = TimeZoneInfo.ConvertTimeFromUtc(utcNow, chinaTimeZone);
            return chinaTime.ToString("HH:mm:ss");
        }

        //解析转写结果，拼接新的转语音文本模型
        private void AppendTransText(ref SubtitleModel subtitleInfo, TransResult transResult)
        {
            // Translations are accumulated across calls, while the original text is appended or
            // replaced depending on type.
            List<Translation> translations = transResult.translation;
            string SelfLang = GlobalMeetingInfo.Meeting!.Lang;

            subtitleInfo.TranslateVisible = Visibility.Visible;
            foreach (var translation in translations)
            {
                // Example: the meeting Lang is "zh" and translations arrive in "en" and "ja". Both
                // contents are appended, one after the other, and "zh" is skipped.
                if (SelfLang != translation.lang)
                {
                    // 次数关键：在大于2个翻译语言时，string类型要加，string类型不是String拼接运算符重载函数会把每次的都覆盖了
                    subtitleInfo.TranslateFinalText += translation.content;
                }
            }

            // Type "0" adds to the running transcript. Type "1" replaces ContentText with the
            // latest highlight.
            if (transResult.type == "0") // 机器转写
            {
                subtitleInfo.SubTitleText += transResult.original;
            }
            else if (transResult.type == "1") //高光
            {
                subtitleInfo.ContentText = transResult.original;
            }
        }

        /// <summary>
        /// Rebuilds the panel list from the current attendees, with Checked set from the current
        /// selection.
        /// </summary>
        internal void FilterAttendee(ListView listViewAttendee)
        {
            attendeeList.Clear();
            // ItemsSource is cleared first so the control rebinds to the rebuilt list instead of
            // keeping the old binding.
            listViewAttendee.ItemsSource = null;
            attendeesLock.EnterReadLock();
            foreach (var attendee in attendees!)
            {
                var newAttendee = new Attendee();
                // Each panel entry is a separate copy, so panel state stays out of the shared
                // attendees.
                Copy(newAttendee, attendee);
                SetAttendeeIsCheck(newAttendee);
                attendeeList.Add(newAttendee);
            }

            attendeesLock.ExitReadLock();

            listViewAttendee.ItemsSource = attendeeList;
            // No row starts selected. Toggling is done through UpdateFilter.
            listViewAttendee.SelectedIndex = -1;
        }

        /// <summary>
        /// Copies the fields listed below one by one. Checked is set afterwards by
        /// SetAttendeeIsCheck.
        /// </summary>
        private void Copy(Attendee newAttendee, Attendee attendee)
        {
            newAttendee.accountId = attendee.accountId;
            newAttendee.app = attendee.app;
            newAttendee.bizVer = attendee.bizVer;
            newAttendee.cameraForbid = attendee.cameraForbid;
            newAttendee.deviceId = attendee.deviceId;
            newAttendee.deviceType = attendee.deviceType;
            newAttendee.featureId = attendee.featureId;
            newAttendee.featureName = attendee.featureName;
            newAttendee.initiator = attendee.initiator;
            newAttendee.joinTime = attendee.joinTime;
            newAttendee.lang = attendee.lang;
            newAttendee.lastActiveTime = attendee.lastActiveTime;
            newAttendee.meetingId = attendee.meetingId;
            newAttendee.meetingType = attendee.meetingType;
            newAttendee.name = attendee.name;
            newAttendee.ownCameraForbid = attendee.ownCameraForbid;
            newAttendee.ownSoundForbid = attendee.ownSoundForbid;
            newAttendee.phone = attendee.phone;
            newAttendee.pmi = attendee.pmi;
            newAttendee.realName = attendee.realName;
            newAttendee.reconnection = attendee.reconnection;
            newAttendee.role = attendee.role;
            newAttendee.subtitle = attendee.subtitle;
            newAttendee.tjUserId = attendee.tjUserId;
            newAttendee.tmpUserId = attendee.tmpUserId;
            newAttendee.openCamera = attendee.openCamera;
            newAttendee.soundForbid = attendee.soundForbid;
        }

        //过滤出来的字幕列表范围更大，所以循环检索就好了
        internal void Filter()
        {
            // Takes the write lock because filterSubtitles is cleared and refilled here.
            subtitleLock.EnterWriteLock();

            subtitleView.ItemsSource = null;
            if (targetAds.Count() == 0)
            {
                subtitleView.ItemsSource = GlobalMeetingInfo.TransResultMessages;
            }
            else
            {
                filterSubtitles.Clear();
                // Rescans every subtitle in order, so the filtered list keeps the original order.
                foreach (var itemSubTitleItem in GlobalMeetingInfo.TransResultMessages)
                {
                    if (targetAds.Contains(itemSubTitleItem.AccountId))
                    {
                        filterSubtitles.Add(itemSubTitleItem);
                    }
                }

                subtitleView.ItemsSource = filterSubtitles;
            }

            subtitleLock.ExitWriteLock();
        }

        /// <summary>
        /// Empties the selection, so GetSubtitles below returns the full list and the view shows
        /// everything.
        /// </summary>
        internal void ClearFilter()
        {
            if (targetAds.Count > 0)
            {
                targetAds.Clear();
            }

            subtitleView.ItemsSource = null;
            subtitleView.ItemsSource = GetSubtitles();
        }

        //选中一个的时候，因为字幕可能还没有，empty后，有的情况去找过滤参会人找不到
        internal void UpdateFilter(ListView listViewAttendee, string accountId)
        {
            // An id that is not in the panel list is ignored. The subtitle view changes only when
            // Filter runs.
            Attendee? targetAttendee = attendeeList.Where(item => item.accountId == accountId).FirstOrDefault();
            if (targetAttendee != null)
            {
                // Each call toggles the id: a selected id is removed and unchecked, and an
                // unselected one is added and checked.
                if (targetAds.Contains(targetAttendee.accountId))
                {
                    targetAds.Remove(targetAttendee.accountId);
                    targetAttendee.Checked = false;
                }
                else
                {
                    targetAds.Add(targetAttendee.accountId);
                    targetAttendee.Checked = true;
                }

                listViewAttendee.Items.Refresh();
                _log.Debug("更新选中的参会人状态：" + accountId);
            }
        }

        /// <summary>
        /// Checked is true only when a selection exists and contains this account.
        /// </summary>
        private void SetAttendeeIsCheck(Attendee attendee)
        {
            if (targetAds.Count == 0)
            {
                attendee.Checked = false;
            }
            else if (targetAds.Contains(attendee.accountId))
            {
                attendee.Checked = true;
            }
            else
            {
                attendee.Checked = false;
            }
        }
    }
}
