using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using lansaTor.Controllers;
using lansaTor.Models;
using log4net;

namespace lansaTor.ChatModule
{
    /// <summary>
    /// 会中聊天：显示 GlobalMeetingInfo 中的聊天记录和新到的广播消息，按会议的聊天范围向所有人或某人发送消息。
    /// 单例，由 ChatWindow 或侧边栏 PinTabView 承载（同一时间只能有一个父级）。
    /// </summary>
    public partial class ChatView : UserControl
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ChatView));
        private static ChatView _instance;
        private static readonly object LockObject = new object();

        /// <summary>
        /// “所有人”在发送目标中的账号，发送时 targetAccountId 为 0
        /// </summary>
        private const string AllAccountId = "";

        private readonly ObservableCollection<ChatMessage> _messages = new ObservableCollection<ChatMessage>();
        private readonly ObservableCollection<ChatTarget> _targets = new ObservableCollection<ChatTarget>();

        /// <summary>
        /// 历史消息只在第一次加载时查询一次，之后的消息由广播事件送达
        /// </summary>
        private bool _historyQueried;

        /// <summary>
        /// 聊天未显示时收到的他人消息数，显示在控制栏聊天按钮的角标上，打开聊天时清零
        /// </summary>
        private int _unreadCount;

        public static ChatView GetInstance()
        {
            if (_instance == null)
            {
                lock (LockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new ChatView();
                    }
                }
            }

            return _instance;
        }

        private ChatView()
        {
            InitializeComponent();
            MessageList.ItemsSource = _messages;
            TargetBox.ItemsSource = _targets;
            // 单例与程序同生命周期，事件不解除
            MessageEvents.OnBroadCastMessageEvent += OnBroadCastMessage;
            RefreshTargets(null);
            UpdateEmptyHint();
            // 无论从哪里打开聊天（控制栏、成员菜单私聊等），显示时角标清零
            IsVisibleChanged += (sender, e) =>
            {
                if (IsVisible) MainWindow.Instance().MeetingRoom?.MeetingControlBar.ShowUnreadMessage(_unreadCount = 0);
            };
        }

        /// <summary>
        /// 显示已收到的聊天记录，并在第一次加载时向服务端查询历史消息
        /// </summary>
        public void LoadData()
        {
            ReloadMessages();
            if (!_historyQueried)
            {
                _historyQueried = true;
                Log.Debug("查询聊天历史消息");
                CommandController.SendCommand(new CommandArgs
                {
                    command = "QUERY_CHAT_HISTORY_MESSAGE"
                });
            }

            InitChatState();
        }

        /// <summary>
        /// 按本人当前角色和会议的聊天范围刷新可发送的对象和输入框状态
        /// </summary>
        public void InitChatState()
        {
            RefreshTargets((TargetBox.SelectedItem as ChatTarget)?.AccountId);
            var canSend = _targets.Count > 0;
            InputBox.IsEnabled = canSend;
            SendButton.IsEnabled = canSend;
            SendButton.Opacity = canSend ? 1 : 0.4;
            DisableHint.Visibility = canSend ? Visibility.Collapsed : Visibility.Visible;
            Log.Debug($"聊天状态，chatRange:{GlobalMeetingInfo.Meeting?.ChatRange}，canSend:{canSend}");
        }

        /// <summary>
        /// 切换为与该参会人私聊；聊天范围不允许时保持原来的发送对象
        /// </summary>
        public void SetPrivateChatAid(string accountId)
        {
            Log.Debug($"私聊对象：{accountId}");
            var current = (TargetBox.SelectedItem as ChatTarget)?.AccountId;
            RefreshTargets(accountId);
            if ((TargetBox.SelectedItem as ChatTarget)?.AccountId != accountId)
            {
                Log.Info($"当前聊天范围不允许与 {accountId} 私聊");
                RefreshTargets(current);
            }

            InputBox.Focus();
        }

        private void OnBroadCastMessage(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if (e is ChartMessageEventArgs chartMessage)
                {
                    AddMessage(chartMessage.message);
                }
                else if (e is HistoryChartMessageEventArgs)
                {
                    // 历史消息已按 rowid 排序存入 GlobalMeetingInfo，整体重新显示
                    ReloadMessages();
                }

                UpdateEmptyHint();
                ScrollToEnd();
            });
        }

        private void ReloadMessages()
        {
            _messages.Clear();
            foreach (var message in GlobalMeetingInfo.GetChatMessages(int.MinValue, int.MaxValue))
            {
                _messages.Add(message);
            }

            UpdateEmptyHint();
            ScrollToEnd();
        }

        private void AddMessage(ChatMessage message)
        {
            // 与 GlobalMeetingInfo 相同：空消息不显示，同一 rowid 只显示一次
            if (message == null || string.IsNullOrEmpty(message.msg)) return;
            if (_messages.Any(m => m.rowid == message.rowid)) return;
            _messages.Add(message);
            if (!IsVisible && message.fromAccountId != GlobalMeetingInfo.LocalAccountId)
            {
                MainWindow.Instance().MeetingRoom?.MeetingControlBar.ShowUnreadMessage(++_unreadCount);
            }
        }

        private void UpdateEmptyHint()
        {
            EmptyHint.Visibility = _messages.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ScrollToEnd()
        {
            if (_messages.Count > 0)
            {
                MessageList.ScrollIntoView(_messages[_messages.Count - 1]);
            }
        }

        /// <summary>
        /// 重建发送对象列表并选中 preferredAccountId（不在列表中时选第一项）
        /// </summary>
        private void RefreshTargets(string preferredAccountId)
        {
            _targets.Clear();
            if (CanSendToAll())
            {
                _targets.Add(new ChatTarget(AllAccountId, "所有人"));
            }

            var attendees = GlobalMeetingInfo.Meeting?.GetAttendees();
            if (attendees != null)
            {
                foreach (var attendee in attendees)
                {
                    // 自己和非数字账号（如 h323 设备）不能作为私聊对象
                    if (attendee.accountId == GlobalMeetingInfo.LocalAccountId) continue;
                    if (!long.TryParse(attendee.accountId, out _)) continue;
                    if (CanSendTo(attendee))
                    {
                        _targets.Add(new ChatTarget(attendee.accountId, attendee.name));
                    }
                }
            }

            TargetBox.SelectedItem = _targets.FirstOrDefault(t => t.AccountId == preferredAccountId)
                                     ?? _targets.FirstOrDefault();
        }

        private static bool LocalIsAttendee()
        {
            var local = GlobalMeetingInfo.Meeting?.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
            return local == null || RoleEnumHelper.IsAttendee(local.role);
        }

        /// <summary>
        /// 聊天范围只约束普通与会者，主持人和联席主持人不受限。
        /// 1 所有人：公开聊天，私聊任何人；2 仅主持人：只能私聊主持人/联席主持人；
        /// 3 公开聊天，私聊只限主持人/联席主持人；4 全员禁言。
        /// 私聊的规则与成员列表、视频窗口菜单中“私聊”项的显示规则相同。
        /// </summary>
        private static bool CanSendToAll()
        {
            var chatRange = GlobalMeetingInfo.Meeting?.ChatRange ?? 1;
            return !LocalIsAttendee() || chatRange == 1 || chatRange == 3;
        }

        private static bool CanSendTo(Attendee target)
        {
            var chatRange = GlobalMeetingInfo.Meeting?.ChatRange ?? 1;
            return !LocalIsAttendee() || chatRange == 1 ||
                   (chatRange != 4 && !RoleEnumHelper.IsAttendee(target.role));
        }

        private static bool IsAllowed(ChatTarget target)
        {
            if (target.AccountId == AllAccountId) return CanSendToAll();
            var attendee = GlobalMeetingInfo.Meeting?.GetAttendeeByAccountId(target.AccountId);
            return attendee != null && CanSendTo(attendee);
        }

        private void Send()
        {
            var text = InputBox.Text?.Trim();
            // 空消息不发送
            if (string.IsNullOrEmpty(text)) return;

            var target = TargetBox.SelectedItem as ChatTarget;
            // 聊天范围或参会人可能在选择之后发生了变化，发送前再检查一次
            if (target == null || !IsAllowed(target))
            {
                Log.Info($"当前聊天范围不允许发送给：{target?.AccountId}");
                InitChatState();
                return;
            }

            var isAll = target.AccountId == AllAccountId;
            var local = GlobalMeetingInfo.Meeting?.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
            // 字段与 NOTIFY_BROADCAST_MESSAGE_FX 中 ChatMessage 的字段相同，rowid 和时间由服务端生成
            CommandController.SendCommand(new CommandArgs
            {
                command = "BROADCAST_MESSAGE_FX",
                data = new
                {
                    targetAccountId = isAll ? 0L : long.Parse(target.AccountId),
                    targetAccountName = isAll ? "" : target.Name,
                    fromAccountId = GlobalMeetingInfo.LocalAccountId,
                    fromAccountName = string.IsNullOrEmpty(local?.name) ? GlobalMeetingInfo.LocalAttendeeName : local.name,
                    msgType = "text",
                    msg = text
                }
            }, true);
            InputBox.Text = "";
        }

        private void SendButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Send();
        }

        private void InputBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                Send();
            }
        }

        private void TargetBox_DropDownOpened(object sender, EventArgs e)
        {
            // 参会人随时进出，展开时按当前名单重建
            RefreshTargets((TargetBox.SelectedItem as ChatTarget)?.AccountId);
        }

        /// <summary>
        /// 发送对象：“所有人”或一位参会人
        /// </summary>
        public class ChatTarget
        {
            public ChatTarget(string accountId, string name)
            {
                AccountId = accountId;
                Name = name;
            }

            public string AccountId { get; }
            public string Name { get; }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
