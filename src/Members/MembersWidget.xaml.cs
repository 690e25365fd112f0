/*
 * Keeps the meeting's attendee list and waiting-room list in sync with application, signalling and
 * RTC events, and shows them in a two-tab panel through one shared instance. The private
 * constructor subscribes every handler to static event sources. Each handler moves onto the UI
 * thread through the Dispatcher, finds the MembersModel by AccountId, and then changes that model
 * or its collection. CollectionChanged handlers on the two ObservableCollections recompute the tab
 * headers, the local member, the new-waiter badge and the admit-all button state. Attendees are
 * ordered by a Sort score from UpdateSort, and both lists are filtered by the search box through
 * one shared predicate. The settings menu and the buttons send commands through CommandController
 * or open confirmation dialogs.
 */
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.Models;
using lansaTor.TipsModule;
using lansaTor.XrtcWrapper;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace lansaTor.Members
{
    /// <summary>
    /// member list control.
    /// </summary>
    public partial class MembersWidget : UserControl, INotifyPropertyChanged
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MembersWidget));

        /// <summary>
        /// The one lazily created instance. The constructor is private, so GetInstance is the only
        /// way to obtain the control.
        /// </summary>
        private static MembersWidget _instance = null;
        private static readonly object LockObject = new object();
        /// <summary>
        /// Set by NtyAllWaitingListEvent just before it clears the waiting list and refills it with
        /// a non-empty list. The waiting list's CollectionChanged handler resets it on the next
        /// empty notification, so that the Clear does not jump back to the member tab.
        /// </summary>
        private bool _isActiveClear = false;

        /// <summary>
        /// notify property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// notify property changed.
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged(String propertyName)
        {
            // Callers pass property names as literal strings. Renaming a property without changing
            // its string silently breaks the XAML binding.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The first call should come from the UI thread. The constructor creates WPF content, and
        /// every handler later dispatches to this instance's Dispatcher.
        /// </summary>
        public static MembersWidget GetInstance()
        {
            // double check for singleton instance.
            if (_instance == null)
            {
                // Double-checked locking. The outer null test keeps later calls from taking the
                // lock. The inner test stops a second construction when two threads pass the outer
                // test together.
                lock (LockObject)
                {
                    if (_instance == null)
                    {
                        // The control's rendered output is cached as a bitmap at scale 1.0 and
                        // snapped to device pixels, so redraws reuse that bitmap.
                        _instance = new MembersWidget
                        {
                            CacheMode = new BitmapCache
                            {
                                RenderAtScale = 1.0,
                                SnapsToDevicePixels = true
                            }
                        };
                    }
                }
            }

            return _instance;
        }

        private MembersModel _localMember;

        /// <summary>
        /// Refers to the local user's model taken from MemberInfos. The member collection handler
        /// assigns it; it does not clear it when the local entry is removed.
        /// </summary>
        public MembersModel LocalMember
        {
            get => _localMember;
            set
            {
                _localMember = value;
                OnPropertyChanged("LocalMember");
            }
        }

        private string _memberHeader;

        /// <summary>
        /// Text of the member tab header. The member collection handler sets it, capping the count
        /// display at 999+.
        /// </summary>
        public string MemberHeader
        {
            get => _memberHeader;
            set
            {
                _memberHeader = value; OnPropertyChanged("MemberHeader");
            }
        }

        private string _waitHeader;

        /// <summary>
        /// Text of the waiting-room tab header. It is rebuilt on every waiting-list change with the
        /// same 999+ cap.
        /// </summary>
        public string WaitHeader
        {
            get => _waitHeader;
            set
            {
                _waitHeader = value;
                OnPropertyChanged("WaitHeader");
            }
        }

        private bool _isNewWait;

        /// <summary>
        /// Badge flag. It is raised when a waiter is added while the member tab (index 0) is
        /// selected, and cleared when the waiting-room tab is selected.
        /// </summary>
        public bool IsNewWait
        {
            get => _isNewWait;
            set
            {
                _isNewWait = value;
                OnPropertyChanged("IsNewWait");
            }
        }

        private bool _isAllInBtn;

        /// <summary>
        /// True while any waiting entry has IsWait == 1.
        /// </summary>
        public bool IsAllInBtn
        {
            get => _isAllInBtn;
            set
            {
                _isAllInBtn = value;
                OnPropertyChanged("IsAllInBtn");
            }
        }

        private ListCollectionView _viewSrc;

        /// <summary>
        /// Sorted and filtered view over MemberInfos. It is the ItemsSource of MemberViewer.
        /// </summary>
        public ListCollectionView ViewSrc
        {
            get => _viewSrc;
            set
            {
                _viewSrc = value;
                OnPropertyChanged("ViewSrc");
            }
        }
        
        private ObservableCollection<MembersModel> _memberInfos;

        public ObservableCollection<MembersModel> MemberInfos
        {
            get => _memberInfos;
            set
            {
                _memberInfos = value;
                OnPropertyChanged("MemberInfos");
            }
        }

        private ListCollectionView _waitSrc;

        /// <summary>
        /// View over WaitInfos. It uses the shared search filter but has no sort, so entries keep
        /// their insertion order.
        /// </summary>
        public ListCollectionView WaitSrc
        {
            get => _waitSrc;
            set
            {
                _waitSrc = value;
                OnPropertyChanged("WaitSrc");
            }
        }

        private ObservableCollection<MembersModel> _waitInfos;

        public ObservableCollection<MembersModel> WaitInfos
        {
            get => _waitInfos;
            set
            {
                _waitInfos = value;
                OnPropertyChanged("WaitInfos");
            }
        }

        /// <summary>
        /// Kept as a single instance so that UpdateSort can remove and re-add it to force the view
        /// to re-sort.
        /// </summary>
        private readonly SortDescription _sortDescription;

        /// <summary>
        /// Shared by both views. It reads SearchName.Text when it is evaluated, so a view
        /// re-filters only when its Filter property is reassigned.
        /// </summary>
        private readonly Predicate<object> _searchPredicate;

        private MembersWidget()
        {
            this.InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties.
            this.DataContext = this;
            InternalEvents.UserEnterOrLeave += OnUserEnterOrLeave;
            InternalEvents.UserNameChanged += InternalEvents_UserNameChanged;
            InternalEvents.UserDeviceTypeChanged += InternalEvents_UserDeviceTypeChanged;
            InternalEvents.UserVideoStateChanged += OnUserVideoStateChanged;
            InternalEvents.UserAudioStateChanged += OnUserAudioStateChanged;
            InternalEvents.UserRoleChanged += OnUserRoleChanged;
            InternalEvents.FocusVideoChanged += OnFocusVideoChanged;
            InternalEvents.JoinFromWaitingRoomEvent += OnJoinFromWaitingRoom;
            MessageEvents.OnNtyStartWaitingRoomEvent += NtyStartWaitingRoomEvent;
            MessageEvents.OnNtyAllWaitingListEvent += NtyAllWaitingListEvent;
            MessageEvents.OnNtyEnterRoomResponseEvent += EnterRoomResponse;
            MessageEvents.OnNtyAllEnterRoomResponseEvent += AllEnterRoomResponse;
            MessageEvents.OnNtyAllRemoveRoomResponseEvent += AllRemoveRoomResponse;
            MessageEvents.OnRemoveRoomResponseEvent += RemoveRoomResponse;
            MessageEvents.OnNtyRemoveFromWaitingRoomEvent += NtyRemoveFromWaitingRoomEvent;
            MessageEvents.OnNtyAttendeeJoinWaitingRoomEvent += NtyAttendeeJoinWaitingRoomEvent;
            MessageEvents.OnNtyAttendeeLeaveWaitingRoomEvent += NtyAttendeeLeaveWaitingRoomEvent;
            XRTCCallbackEvents.OnRemoteUserVoiceVolume += RemoteUserVoiceVolumeEvent;
            XRTCCallbackEvents.OnLocalUserVoiceVolume += LocalUserVoiceVolumeEvent;
            InternalEvents.ShareScreenStateChanged += OnShareScreenAvailable;
            InternalEvents.ClearAttendees += OnClearAttendees;

            // initialize member members collection.
            _memberInfos = new ObservableCollection<MembersModel>();
            // Runs on every add, remove or clear of the member list. Changes to properties of
            // existing models do not reach it.
            _memberInfos.CollectionChanged += (s, e) =>
            {
                // Finds the local user by GlobalMeetingInfo.LocalAccountId. If the local user is
                // absent, LocalMember is left unchanged.
                var localInfo = MemberInfos.FirstOrDefault(item => item.AccountId == GlobalMeetingInfo.LocalAccountId);
                if (localInfo != null)
                {
                    // Reassigns only when nothing is set yet, or when the account or role differs.
                    // This avoids a LocalMember change notification on every list change.
                    if (LocalMember == null)
                    {
                        LocalMember = localInfo;
                    }
                    else if (LocalMember.AccountId != localInfo.AccountId || LocalMember.Role != localInfo.Role)
                    {
                        LocalMember = localInfo;
                    }
                }

                // For example, 12 attendees gives "(12)", while 1000 or more gives "(999+)".
                MemberHeader = MemberInfos.Count >= 1000 ? $"会议中(999+)" : $"会议中({MemberInfos.Count})";
            };

            // member collection data source.
            ViewSrc = new ListCollectionView(_memberInfos);
            // Descending, so higher SortHelper scores appear first in the list.
            _sortDescription = new SortDescription("Sort", ListSortDirection.Descending);
            ViewSrc.SortDescriptions.Add(_sortDescription);
            // An empty search text passes every item. Otherwise an item passes when its MemberName
            // contains the text, using string.Contains, which is ordinal and case-sensitive.
            // Objects that are not MembersModel are rejected.
            _searchPredicate = p =>
            {
                //筛选结果
                if (string.IsNullOrEmpty(SearchName.Text))
                {
                    return true;
                }

                if (p is MembersModel result && result.MemberName.Contains(SearchName.Text))
                {
                    return true;
                }

                return false;
            };
            MemberViewer.ItemsSource = ViewSrc;

            //initialize member wait collection.
            _waitInfos = new ObservableCollection<MembersModel>();
            // Handles changes to the waiting list: tab switching on empty, header text, the
            // new-waiter badge and the admit-all state.
            _waitInfos.CollectionChanged += (s, e) =>
            {
                // When the list becomes empty, the panel returns to the member tab, unless the
                // emptying was the Clear that comes before a refill. Example: a full-list
                // notification with 3 waiters sets the flag. The Clear then reaches count 0 and
                // resets the flag, the tab stays, and the 3 Adds follow. With 0 waiters the flag
                // stays false and the Clear switches to tab 0.
                if (WaitInfos.Count == 0)
                {
                    if (_isActiveClear)
                    {
                        _isActiveClear = false;
                    }
                    else
                    {
                        SetCurrentTab(0);
                    }
                }

                // refresh waiting room count.
                WaitHeader = $"等候室({(WaitInfos.Count >= 1000 ? "999+" : WaitInfos.Count.ToString())})";

                // Only Add actions raise the badge, and only when the member tab is showing.
                // Removals and clears leave IsNewWait as it is.
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    if (ListTabControl.SelectedIndex == 0)
                    {
                        IsNewWait = true;
                    }
                }

                // Changing IsWait on an existing entry does not raise CollectionChanged. This
                // value is therefore recomputed only when entries are added, removed or cleared.
                IsAllInBtn = WaitInfos.Any(a => a.IsWait == 1);
            };

            // bind waiting data source.
            WaitSrc = new ListCollectionView(_waitInfos);
            WaitViewer.ItemsSource = WaitSrc;
        }

        /// <summary>
        /// invoked when clear all attendees.
        /// </summary>
        private void OnClearAttendees()
        {
            //参会成员列表全部移除
            MemberInfos.Clear();
        }

        /// <summary>
        /// invoked when user is enter or leave meeting.
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="isLeave"></param>
        private void OnUserEnterOrLeave(string accountId, bool isLeave)
        {
            Log.Debug("飞讯通知人员入会或者离会---OnUserEnterOrLeave---start---入参：accountId-" + accountId + ",isLeave-" + isLeave.ToString());

            // Unlike the other handlers, this uses a synchronous Invoke, so the raising thread
            // waits until the member list has been updated.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    // check exist.
                    var memberModel = MemberInfos.FirstOrDefault(item => item.AccountId == accountId);
                    // A leave removes the entry if it exists. A leave for an unknown account does
                    // nothing.
                    if (isLeave)
                    {
                        if (memberModel != null)
                        {
                            Log.Debug("移除成员" + memberModel.ToJson(Formatting.None));
                            MemberInfos.Remove(memberModel);
                        }
                    }
                    else
                    {
                        // A join reads the full attendee record from the meeting. If the meeting
                        // has no record for the account, nothing is added.
                        Attendee attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(accountId);
                        if (attendee != null)
                        {
                            // An existing entry is updated in place. UpdateMemberByAttendee does
                            // not recompute RoleString or Sort, whereas a new entry gets both
                            // through AddOneMemberInfoByAttendee.
                            if (memberModel != null)
                            {
                                //已经等候室入会，更新角色信息和状态
                                UpdateMemberByAttendee(attendee, ref memberModel);
                            }
                            else
                            {
                                // 新增人员信息
                                AddOneMemberInfoByAttendee(attendee);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("OnUserEnterOrLeave, errorMsg:" + ex.Message, ex);
                }
            });
        }

        /// <summary>
        /// invoked when user device type is updated.
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="deviceType"></param>
        private void InternalEvents_UserDeviceTypeChanged(string accountId, int deviceType)
        {
            // Queued without waiting. The try/catch inside the lambda keeps exceptions from
            // reaching the Dispatcher.
            this.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    var memberModel = MemberInfos.FirstOrDefault(item => item.AccountId == accountId);
                    if (memberModel != null)
                    {
                        Log.Debug($"update deviceType，old type:{memberModel.IsClient}，new type:{deviceType}");
                        // IsClient holds the raw device type number from the event.
                        memberModel.IsClient = deviceType;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("update deviceType failed, errorMsg:" + ex.Message, ex);
                }
            });
        }

        /// <summary>
        /// invoked when user name is updated.
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="name"></param>
        private void InternalEvents_UserNameChanged(string accountId, string name)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    var memberModel = MemberInfos.FirstOrDefault(item => item.AccountId == accountId.ToString());
                    if (memberModel != null)
                    {
                        Log.Debug("update username，old name:" + memberModel.MemberName + "，new name:" + name);
                        var oldName = memberModel.MemberName;
                        memberModel.MemberName = name;

                        // When the local user is renamed and the meeting shows a screen watermark,
                        // the watermark is redrawn so it carries the new name.
                        if ((accountId == GlobalMeetingInfo.LocalAccountId) && GlobalMeetingInfo.Meeting.ScreenWatermark)
                        {
                            MainWindow.Instance().MeetingRoom.WaterMarkPanel.UpdateWatermark();
                        }
                        
                        // Reassigning Filter makes the view re-evaluate every item. This happens
                        // only when the old or new name matches the search text, because only then
                        // can visibility change. Example: with search "Li", renaming "Wang" to
                        // "Lin" matches the new name, so the entry appears. An empty search text
                        // matches every name, so the view always re-filters.
                        if (oldName.Contains(SearchName.Text) || name.Contains(SearchName.Text))
                        {
                            ViewSrc.Filter = _searchPredicate;
                        }
                    }

                    // The same account can also be in the waiting list, so its name is updated
                    // there too, with the same re-filter rule.
                    var waitModel = WaitInfos.FirstOrDefault(item => item.AccountId == accountId);
                    if (waitModel != null)
                    {
                        var oldName = waitModel.MemberName;
                        waitModel.MemberName = name;

                        if (oldName.Contains(SearchName.Text) || name.Contains(SearchName.Text))
                        {
                            WaitSrc.Filter = _searchPredicate;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("update username failed, errorMsg:" + ex.Message, ex);
                }
            });
        }

        /// <summary>
        /// update user sort.
        /// </summary>
        /// <param name="memberModel"></param>
        /// <param name="sort"></param>
        private void UpdateSort(MembersModel memberModel, bool sort = true)
        {
            //参会成员列表按角色都摄像头状态和设备类型和发言次数进行排序
            var sortHelper = SortHelper.New()
                .SetJoinTime(memberModel.EnterMeetingTime)
                .SetDeviceOperateTime(memberModel.ModifyTime)
                .SetIsCameraEnable(memberModel.IsCamera == 1)
                .SetIsMicEnable(memberModel.IsMic == 1)
                .SetIsSharing(memberModel.IsShare == 1)
                .SetIsFocus(memberModel.IsFocusVideo == 1)
                .SetIsInitiator(RoleEnumHelper.IsHost(memberModel.Role))
                .SetIsCollaborator(RoleEnumHelper.IsLianXiHost(memberModel.Role))
                .SetIsMe(GlobalMeetingInfo.LocalAccountId == memberModel.AccountId);
            // SortHelper combines join time, last device change time, camera, mic, sharing, focus,
            // host, co-host and local-user flags into one value. The Descending sort description
            // uses that value.
            memberModel.Sort = sortHelper.GetValue();
            // Changing Sort on an item does not move it in a ListCollectionView. Clearing and
            // re-adding the description forces a full re-sort. Callers pass false when the model
            // is about to be added, because the view places a new item by the current sort.
            if (sort)
            {
                ViewSrc.SortDescriptions.Clear();
                ViewSrc.SortDescriptions.Add(_sortDescription);
            }
        }

        /// <summary>
        /// invoked when user video state is updated.
        /// </summary>
        /// <param name="attendee"></param>
        private void OnUserVideoStateChanged(Attendee attendee)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                var memberModel = MemberInfos.FirstOrDefault(item => item.AccountId == attendee.accountId);
                if (memberModel != null)
                {
                    Log.Debug($"update user：{memberModel.AccountId} camera state，old state:{memberModel.IsCamera}，new state:{attendee.openCamera}");
                    memberModel.IsCamera = attendee.openCamera ? 1 : 0;
                    // Turning the camera on stamps the current ticks as ModifyTime, and turning it
                    // off writes 0. The mic handler writes the same field, so the most recent
                    // camera or mic event sets it.
                    memberModel.ModifyTime = attendee.openCamera ? DateTime.Now.Ticks : 0;
                    UpdateSort(memberModel, true);
                }
            });
        }

        /// <summary>
        /// invoked when user audio state is updated.
        /// </summary>
        /// <param name="attendee"></param>
        private void OnUserAudioStateChanged(Attendee attendee)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                var memberModel = MemberInfos?.FirstOrDefault(item => item?.AccountId == attendee.accountId);
                if (memberModel != null)
                {
                    Log.Debug($"update user：{memberModel.AccountId} audio state，old state:{memberModel.IsMic}，new state:{attendee.soundForbid}");
                    // A true soundForbid means muted, so IsMic becomes 0 and ModifyTime is reset
                    // to 0. Unmuting gives IsMic 1 and the current ticks.
                    memberModel.IsMic = attendee.soundForbid ? 0 : 1;
                    memberModel.ModifyTime = attendee.soundForbid ? 0 : DateTime.Now.Ticks;
                    UpdateSort(memberModel, true);
                }
            });
        }

        private void OnFocusVideoChanged(string accountId, bool isFocusVideo)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                var memberModel = MemberInfos?.FirstOrDefault(item => item?.AccountId == accountId);
                if (memberModel != null)
                {
                    Log.Debug($"OnFocusVideoChanged：{memberModel.AccountId}，old state:{memberModel.IsFocusVideo}，new state:{isFocusVideo}");
                    // The focus flag affects the role label, its visibility and the sort score, so
                    // all three are refreshed together.
                    memberModel.IsFocusVideo = isFocusVideo ? 1 : 0;
                    memberModel.RoleString = this.GetRoleString(memberModel);
                    memberModel.RoleVisibility = string.IsNullOrEmpty(memberModel.RoleString) ? Visibility.Collapsed : Visibility.Visible;
                    UpdateSort(memberModel, true);
                }
            });
        }

        /// <summary>
        /// invoked when user role is updated.
        /// </summary>
        /// <param name="attendee"></param>
        private void OnUserRoleChanged(Attendee attendee)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                var memberModel = MemberInfos.FirstOrDefault(item => item.AccountId == attendee.accountId);
                if (memberModel != null)
                {
                    Log.Debug($"update user：{memberModel.AccountId} role，old role:{memberModel.Role}，new role:{attendee.role}");
                    // Role affects the label, its visibility and the sort score, so all three are
                    // refreshed after the role is assigned.
                    memberModel.Role = attendee.role;
                    memberModel.RoleString = this.GetRoleString(memberModel);
                    memberModel.RoleVisibility = string.IsNullOrEmpty(memberModel.RoleString) ? Visibility.Collapsed : Visibility.Visible;
                    UpdateSort(memberModel, true);
                    // update local role.
                    if (attendee.accountId == GlobalMeetingInfo.LocalAccountId)
                    {
                        // LocalMember was taken from MemberInfos, so it is set here as well to
                        // keep its role current.
                        LocalMember.Role = attendee.role;
                        //非会议管理员变为普通成员，需跳转到成员列表页
                        if (RoleEnumHelper.IsAttendee(attendee.role))
                        {
                            SetCurrentTab(0);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// 根据成员构建角色提示串
        /// </summary>
        /// <param name="member"></param>
        /// <returns></returns>
        private string GetRoleString(MembersModel member)
        {
            // Builds the label in a fixed order: host, local user, co-host, focus video. Parts are
            // joined with "、" and wrapped in parentheses. Example: a local host who is the focus
            // video gives "(主持人、我、焦点视频)". With no part, the result is "", and callers collapse the
            // label.
            var role = member.Role;
            var accountId = member.AccountId;
            var isfocus = member.IsFocusVideo;

            var roleString = "";
            if (RoleEnumHelper.IsHost(role))
            {
                roleString += "主持人";
            }
            if (GlobalMeetingInfo.LocalAccountId == accountId)
            {
                roleString += string.IsNullOrEmpty(roleString) ? "我" : "、我";
            }
            if (RoleEnumHelper.IsLianXiHost(role))
            {
                roleString += string.IsNullOrEmpty(roleString) ? "联席主持人" : "、联席主持人";
            }
            if (isfocus == 1)
            {
                roleString += string.IsNullOrEmpty(roleString) ? "焦点视频" : "、焦点视频";
            }

            if (string.IsNullOrEmpty(roleString))
            {
                return "";
            }
            return "(" + roleString + ")";
        }

        /// <summary>
        /// invoked when receiving local volume changed.
        /// </summary>
        /// <param name="volume"></param>
        private void LocalUserVoiceVolumeEvent(int volume)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                // Only the local user's entry is updated. The assignment is skipped when the level
                // is unchanged, so frequent volume callbacks do not rewrite the property.
                var memberModel = MemberInfos.FirstOrDefault(a => a.AccountId == GlobalMeetingInfo.LocalAccountId);
                if ((memberModel != null) && (memberModel.MicLev != volume))
                    memberModel.MicLev = volume;
            });
        }

        /// <summary>
        /// invoked when receiving remote volume changed.
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="volume"></param>
        private void RemoteUserVoiceVolumeEvent(string uid, int volume)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                // Volume reports for accounts not in the member list are ignored.
                if (MemberInfos.Any(a => a.AccountId == uid))
                {
                    var memberModel = MemberInfos.FirstOrDefault(a => a.AccountId == uid);
                    if ((memberModel != null) && (memberModel.MicLev != volume))
                        memberModel.MicLev = volume;
                }
            });
        }

        /// <summary>
        /// invoked when user share screen.
        /// </summary>
        private void OnShareScreenAvailable(Attendee attendee)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                var memberModel = MemberInfos.FirstOrDefault(a => a.AccountId == attendee.accountId);
                if (memberModel != null)
                {
                    // Sharing state feeds the sort score, so the list is re-sorted after it
                    // changes.
                    memberModel.IsShare = attendee.isSharing ? 1 : 0;
                    UpdateSort(memberModel, true);
                }
            });
        }

        /// <summary>
        /// invoked when waiting room is started or stopped.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NtyStartWaitingRoomEvent(object sender, ResultEventArgs e)
        {
            // The waiting-room checkbox is set to the result carried by the notification. This is
            // how a click on it is confirmed.
            this.Dispatcher.InvokeAsync(() =>
            {
                Log.Info("开启等候室通知---NtyStartWaitingRoomEvent---start---入参：" + e.ToJson(Formatting.None));

                // state update.
                WaitMeeting.IsChecked = e.result;
            });
        }

        /// <summary>
        /// invoked when receiving all waiting list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="waitList"></param>
        private void NtyAllWaitingListEvent(object sender, List<Attendee> waitList)
        {
            try
            {
                // Replaces the whole waiting list with the list from the server, on the UI thread.
                this.Dispatcher.InvokeAsync(() =>
                {
                    //等候室成员存在时，清空列表不切换tab
                    if (waitList.Count > 0)
                    {
                        // A non-empty replacement keeps the current tab. See _isActiveClear.
                        _isActiveClear = true;
                    }

                    WaitInfos.Clear();
                    // The colour allocator is reset with the list, so rebuilt entries get their
                    // head colours assigned again from the start.
                    WaitingRoomHeadColorUtil.Clear();
                    waitList.ForEach(attendee =>
                    {
                        MembersModel model = new MembersModel()
                        {
                            AccountId = attendee.accountId.ToString(), MemberName = attendee.realName ?? "",
                            Role = attendee.role, IsCamera = attendee.openCamera ? 1 : 0,
                            IsMic = attendee.soundForbid ? 0 : 1, IsClient = attendee.deviceType,
                            IsWait = attendee.status == 1 ? 1 : 0,
                            EnterMeetingTime = attendee.joinTime,
                            HeadBgColor = WaitingRoomHeadColorUtil.GetUserIconColor(false)
                        };
                        // Each Add raises the waiting-list handler. Header, badge and admit-all
                        // state therefore update per entry.
                        WaitInfos.Add(model);
                    });

                });
            }
            catch (Exception e)
            {
                Log.Error("NtyAllWaitingListEvent ,errorMsg:" + e.Message, e);
            }
        }

        /// <summary>
        /// invoked when receiving attendee join notification.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="attendee"></param>
        private void NtyAttendeeJoinWaitingRoomEvent(object sender, WaitJoinEventArgs attendee)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                Log.Debug("参会人加入等候室---NtyAttendeeJoinWaitingRoomEvent---start---入参：" + attendee.ToJson(Formatting.None));

                // Adds only when the account is not already waiting and the meeting's waiting room
                // is on. Duplicate join notifications are ignored.
                if (WaitInfos.All(a => a.AccountId != attendee.accountId) 
                    && GlobalMeetingInfo.Meeting.WaitingRoom)
                {
                    var model = new MembersModel()
                    {
                        AccountId = attendee.accountId, MemberName = attendee.realName ?? "",
                        Role = attendee.role, IsClient = attendee.deviceType, IsWait = 1,
                        EnterMeetingTime = attendee.joinTime,
                        HeadBgColor = WaitingRoomHeadColorUtil.GetUserIconColor(false)
                    };
                    WaitInfos.Add(model);
                }
            });
        }

        /// <summary>
        /// invoked when receiving all enter room response.
        /// </summary>
        /// <returns></returns>
        private void AllEnterRoomResponse(object sender, ResultEventArgs e)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                // Success marks every entry as admitted (IsWait 0), and failure marks every entry
                // as waiting again (1). Entries stay in the list until removal notifications
                // arrive.
                foreach (var waitingVM in WaitInfos)
                {
                    if (e.result)
                    {
                        waitingVM.IsWait = 0;
                    }
                    else
                    {
                        waitingVM.IsWait = 1;
                    }
                }
            });
        }

        /// <summary>
        /// invoked when receiving all remove room response.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AllRemoveRoomResponse(object sender, ResultEventArgs e)
        {
            // A successful remove-all empties the waiting list, and the waiting-list handler then
            // switches tabs or keeps the current one. On failure every entry is marked as waiting
            // again.
            if (e.result)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    WaitInfos.Clear();
                });
            }
            else
            {
                foreach (var item in WaitInfos)
                {
                    item.IsWait = 1;
                }
            }
        }

        /// <summary>
        /// invoked when receiving remote removed from room.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveRoomResponse(object sender, EnterMeetEventArgs e)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                Log.Debug("移除单个响应---RemoveRoomResponse---start---入参：" + e.ToJson(Formatting.None));
                // Removes the targeted waiter, matched by the string form of targetAccountId.
                // Unknown accounts are ignored.
                var memberModel = WaitInfos.FirstOrDefault(x => x.AccountId == e.targetAccountId.ToString());
                if (memberModel != null)
                {
                    WaitInfos.Remove(memberModel);
                }
            });
        }

        /// <summary>
        /// invoked when receiving member be update of enter room response.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EnterRoomResponse(object sender, EnterMeetEventArgs e)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                Log.Debug("从等候室入会---EnterRoomResponse---start---入参：" + e.ToJson(Formatting.None));

                var model = WaitInfos.FirstOrDefault(x => x.AccountId == e.targetAccountId.ToString());
                if (model != null)
                {
                    // Success only marks the entry as admitted. OnJoinFromWaitingRoom removes it
                    // once the RTC join for that account is reported.
                    model.IsWait = e.result ? 0 : 1;
                }
            });
        }
        
        /// <summary>
        /// invoked when receiving remote left waiting room.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NtyAttendeeLeaveWaitingRoomEvent(object sender, WaitLeaveEventArgs e)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                Log.Debug("参会人离开等候室---NtyAttendeeLeaveWaitingRoomEvent---start---入参：" + e.ToJson(Formatting.None));
                // Notifications whose type is "3" leave the entry in place. Every other type
                // removes the matching waiter.
                if (e.type != "3")
                {
                    var model = WaitInfos.FirstOrDefault(x => x.AccountId == e.targetAccountId.ToString());
                    if (model != null)
                    {
                        WaitInfos.Remove(model);
                    }
                }
            });
        }
        
        /// <summary>
        /// 收到rtc加入房间时调用移除等候室参会人
        /// </summary>
        /// <param name="accountId"></param>
        private void OnJoinFromWaitingRoom(string accountId)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                Log.Debug("参会人从等候室入会连上了rtc -- accountId：" + accountId);
                    
                // The waiter has connected to RTC, so their waiting entry is removed.
                // OnUserEnterOrLeave adds them to the member list.
                var model = WaitInfos.FirstOrDefault(x => x.AccountId == accountId);
                if (model != null)
                {
                    WaitInfos.Remove(model);
                }
            });
        }
        
        /// <summary>
        /// invoked when an attendee is removed from waiting room.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NtyRemoveFromWaitingRoomEvent(object sender, WaitRemoveEventArgs e)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                Log.Debug("从等候室移除---NtyRemoveFromWaitingRoomEvent---start---入参：" + e.ToJson(Formatting.None));

                // Removes the targeted waiter if present. This keeps the list consistent with
                // removals made elsewhere.
                var model = WaitInfos.FirstOrDefault(x => x.AccountId == e.targetAccountId.ToString());
                if (model != null)
                {
                    WaitInfos.Remove(model);
                }
            });
        }

        /// <summary>
        /// 添加一个人员信息
        /// </summary>
        /// <param name="attendee"></param>
        private void AddOneMemberInfoByAttendee(Attendee attendee)
        {
            try
            {
                // Guards against duplicates. An account already in the list is left unchanged.
                var member = MemberInfos.FirstOrDefault(item => item.AccountId == attendee.accountId);

                if (member == null)
                {
                    // A missing name becomes "" and a missing header colour falls back to
                    // "#3959E2".
                    member = new MembersModel()
                    {
                        AccountId = attendee.accountId,
                        MemberName = attendee.name ?? "",
                        Role = attendee.role,
                        EnterMeetingTime = attendee.joinTime,
                        IsCamera = attendee.openCamera ? 1 : 0,
                        IsMic = attendee.soundForbid ? 0 : 1,
                        IsClient = attendee.deviceType,
                        HeadBgColor = attendee.HeaderColor ?? "#3959E2"
                    };
                    // RoleString and Sort are filled in before Add, so the view places the new
                    // entry at its sorted position. sort is false because the view sorts on
                    // insertion.
                    member.RoleString = this.GetRoleString(member);
                    member.RoleVisibility = string.IsNullOrEmpty(member.RoleString) ? Visibility.Collapsed : Visibility.Visible;
                    UpdateSort(member, false);
                    MemberInfos.Add(member);
                }
            }
            catch (Exception ex)
            {
                Log.Error("AddOneMemberInfoByAttendee, errorMsg:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 根据参会人更新成员信息
        /// </summary>
        /// <param name="attendee"></param>
        /// <param name="member"></param>
        private void UpdateMemberByAttendee(Attendee attendee, ref MembersModel member)
        {
            try
            {
                if (attendee != null)
                {
                    // A null or empty name is stored as "". Role string, visibility and sort are
                    // not recomputed here.
                    member.MemberName = string.IsNullOrEmpty(attendee.name) ? "" : attendee.name;
                    member.Role = attendee.role;
                    member.EnterMeetingTime = attendee.joinTime;
                    member.AccountId = attendee.accountId;
                    member.IsCamera = attendee.openCamera ? 1 : 0;
                    member.IsMic = attendee.soundForbid ? 0 : 1;
                    member.IsClient = attendee.deviceType;
                }
            }
            catch (Exception ex)
            {
                Log.Error("UpdateMemberByAttendee, errorMsg:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// set setting menu states.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingBtnInitialized(object sender, EventArgs e)
        {
            // Removes SettingMenu's own ContextMenu when the button initializes. The menu is
            // opened only through SettingButtonClick.
            SettingMenu.ContextMenu = null;
        }

        /// <summary>
        /// open setting setting menu.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingButtonClick(object sender, RoutedEventArgs e)
        {
            // The checkboxes are synced from the current meeting state each time the menu opens,
            // then the menu is placed below SettingBtn.
            this.LockMeeting.IsChecked = GlobalMeetingInfo.Meeting.IsLock;
            this.WaitMeeting.IsChecked = GlobalMeetingInfo.Meeting.WaitingRoom;
            SettingMenu.PlacementTarget = SettingBtn;
            SettingMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            SettingMenu.IsOpen = true;
        }

        /// <summary>
        /// lock meeting and waiting room menu click handler method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MeetingCbxClick(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            if (checkbox != null)
            {
                // Dispatches on the checkbox's Content text. The XAML content strings must match
                // these literals exactly.
                if (checkbox.Content.ToString() == "锁定会议")
                {
                    // IsChecked reflects the state after the click. Checking opens the lock
                    // dialog, and unchecking sends LOCK with status "off" straight away.
                    if (LockMeeting.IsChecked == true)
                    {
                        LockMeetingDialog dialog = new LockMeetingDialog();
                        dialog.Owner = MainWindow.Instance();
                        dialog.WindowStartupLocation = MainWindow.Instance().IsVisible ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
                        dialog.ShowDialog();
                    }
                    else
                    {
                        CommandController.SendCommand(new CommandArgs() { command = "LOCK", data = new { status = "off" } });

                        // close menu.
                        this.SettingMenu.IsOpen = false;
                    }
                }
                else if (checkbox.Content.ToString() == "开启等候室")
                {
                    // Turning the waiting room on only sends the command. NtyStartWaitingRoomEvent
                    // later sets the checkbox from the server result.
                    if (WaitMeeting.IsChecked == true)
                    {
                        CommandController.SendCommand(new CommandArgs() { command = "START_WAITING_ROOM" });
                    }
                    else
                    {
                        // Turning it off while people are waiting asks what to do with them
                        // through a dialog. With nobody waiting, it sends CLOSE_WAITING_ROOM with
                        // isAllAddmit 0 directly.
                        if (WaitInfos.Count > 0)
                        {
                            // The dialog is queued on the Dispatcher, so the menu closes below
                            // before the modal dialog opens.
                            Dispatcher.InvokeAsync(() =>
                            {
                                var view = new CloseWaitingRoomDialog { Owner = MainWindow.Instance() };
                                view.Init(CloseWaitingRoomDialogType.CLOSE_NOT_REMOVE);
                                view.WindowStartupLocation = MainWindow.Instance().IsVisible ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
                                view.ShowDialog();
                            });
                        }
                        else
                        {
                            CommandController.SendCommand(new CommandArgs() { command = "CLOSE_WAITING_ROOM", data = new { isAllAddmit = 0 } });
                        }
                    }

                    // close menu.
                    this.SettingMenu.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// retake initiator button click command method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RetakeInitiatorBtnClick(object sender, RoutedEventArgs e)
        {
            // Only the meeting creator can take the host role back. The data carries the local
            // account, the target role and the current initiator.
            if (GlobalMeetingInfo.LocalAccountId == GlobalMeetingInfo.Meeting.Creator)
            {
                var data = new { accountId = GlobalMeetingInfo.LocalAccountId,
                    role = RoleEnum.InferiorMainSpeaker, initiator = GlobalMeetingInfo.Meeting.Initiator };
                CommandController.SendCommand(new CommandArgs { command = "SET_ROLE", data = data });
            }
        }

        /// <summary>
        /// mute all button click handler method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MuteAllBtnClick(object sender, RoutedEventArgs e)
        {
            // create dialog.
            var tipsDialog = new MuteAllDialog
            {
                Owner = MainWindow.Instance(),
                Topmost = true,
                WindowStartupLocation = MainWindow.Instance().IsVisible ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen
            };
            // Modal. The dialog handles muting everyone.
            tipsDialog.ShowDialog();
        }

        /// <summary>
        /// unmute all button click handler method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnmuteAllBtnClick(object sender, RoutedEventArgs e)
        {
            // Sends the command directly, with no confirmation.
            CommandController.SendCommand(new CommandArgs { command = "CANCEL_ALL_SOUND_MUTE" });
        }

        /// <summary>
        /// remove all button click handler method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveAllBtnClick(object sender, RoutedEventArgs e)
        {
            // 创建弹窗
            var view = new CloseWaitingRoomDialog { Owner = MainWindow.Instance() };
            // REMOVE mode of the shared dialog, used to remove all waiters.
            view.Init(CloseWaitingRoomDialogType.REMOVE);
            view.WindowStartupLocation = MainWindow.Instance().IsVisible ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            view.ShowDialog();
        }

        /// <summary>
        /// add all button click handler method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddAllBtnClick(object sender, RoutedEventArgs e)
        {
            //  创建弹窗
            var view = new CloseWaitingRoomDialog { Owner = MainWindow.Instance() };
            // REMOVE_AND_ENTER mode of the same dialog, used to admit all waiters.
            view.Init(CloseWaitingRoomDialogType.REMOVE_AND_ENTER);
            view.WindowStartupLocation = MainWindow.Instance().IsVisible ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            view.ShowDialog();
        }

        /// <summary>
        /// clear search name input text.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearSearch(object sender, MouseButtonEventArgs e)
        {
            SearchName.Text = "";
        }

        /// <summary>
        /// reset member list viewer height.
        /// </summary>
        private void SetScrollViewerHeight()
        {
            // Gives the member list the space left after the search box and initiator button rows.
            // Example: 600 − 40 − 50 = 510. A result of zero or less, as before layout, is
            // ignored.
            var height = ActualHeight - SearchBoxGrid.ActualHeight - InitiatorBtnGrid.ActualHeight;
            if (height > 0)
            {
                MemberViewer.Height = height;
            }
        }

        /// <summary>
        /// set members list viewer height.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SetScrollViewerHeight();
        }

        /// <summary>
        /// set members list viewer height.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetScrollViewerHeight();
        }

        /// <summary>
        /// search input text handler method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs args)
        {
            // Reassigning Filter, even with the same predicate, makes both views re-evaluate
            // against the new search text. The work is queued on the Dispatcher.
            this.Dispatcher.InvokeAsync(() =>
            {
                WaitSrc.Filter = _searchPredicate;
                ViewSrc.Filter = _searchPredicate;
            });
        }
        
        /// <summary>
        /// selection changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tabControl = (TabControl)sender;
            if (tabControl != null)
            {
                TabItem tabItem = (TabItem)tabControl.SelectedItem;  
                Log.Debug($"选中的tab：{tabItem?.Header}");
                // The waiting-room tab is found by its header text rather than its index.
                // Selecting it clears the badge, closes the join tip if it is showing, and resets
                // the control bar's waiting count.
                if (tabItem != null && tabItem.Header != null && tabItem.Header.ToString().Contains("等候室"))
                {
                    IsNewWait = false;
                    if (WaitingRoomAttendeeJoinTips.GetInstance().Visibility == Visibility.Visible)
                    {
                        Log.Debug("关闭等候室提示");
                        WaitingRoomAttendeeJoinTips.GetInstance().CloseTips();
                    }
                    MainWindow.Instance().MeetingRoom.MeetingControlBar.ClearWaitingRoomCount();
                }
            }
        }

        /// <summary>
        /// 选中切换tab并刷新
        /// </summary>
        public void SetCurrentTab(int tabIndex)
        {
            // Index 0 is the member tab, as used by the handlers above. Setting SelectedIndex
            // raises TabControl_SelectionChanged.
            ListTabControl.SelectedIndex = tabIndex;
        }
    }
}
