/*
 * Holds the display state of one member-list row and raises PropertyChanged whenever a setter
 * changes a value, so bound views refresh. Setting MemberName also derives FirstName from it.
 * ModifyTime and EnterMeetingTime are stored as absolute values but read back as offsets from the
 * meeting's StartUpTime, so reading them needs GlobalMeetingInfo.Meeting to be set.
 */
using System.ComponentModel;
using System.Windows;
using lansaTor.Common.Utils;
using lansaTor.Controllers;

namespace lansaTor.Members
{
    public class MembersModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called from the setters only after the stored value actually changes, so assigning an
        /// equal value triggers no binding update.
        /// </summary>
        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private string _headBgColor;

        private string _memberName;
        private string _accountId;
        private int _role;
        private string _roleString;
        /// <summary>
        /// Left unset, this is Visibility.Visible, the enum's zero value.
        /// </summary>
        private Visibility _roleVisibility;
        private string _firstName;
        /// <summary>
        /// The Is* fields are ints rather than bools; MembersListItem treats an IsMic of 0 as muted
        /// and any other value as on.
        /// </summary>
        private int _isMic;
        private int _micLev;
        private int _isCamera;
        private long _modifyTime;
        private int _isClient;
        private int _isWait;
        private int _isFocusVideo;
        private int _isShare;
        //进入会议的时间
        private long _enterMeetingTime;

        //排序时间
        private long _sort = 0;

        public string HeadBgColor //首字背景色
        {
            get { return _headBgColor; }
            set
            {
                // Strings compare by value here, so assigning an equal color string raises no
                // notification.
                if (_headBgColor != value)
                {

                    _headBgColor = value;
                    OnPropertyChanged(nameof(HeadBgColor));
                }
            }
        }

        public string MemberName //成员名称
        {
            get { return _memberName; }
            set
            {
                if (_memberName != value)
                {
                    _memberName = value;
                    // A null or empty name leaves FirstName at its previous value. Names of two or
                    // more characters go through StringUtil.GetSubStringName, and a one-character
                    // name becomes its own FirstName, so "A" gives "A". FirstName's notification
                    // fires before MemberName's.
                    if (!string.IsNullOrEmpty(_memberName))
                    {
                        if (_memberName.Length >= 2)
                        {
                            FirstName = StringUtil.GetSubStringName(_memberName);
                        }
                        else
                        {
                            FirstName = _memberName;
                        }

                    }
                    OnPropertyChanged(nameof(MemberName));
                }
            }
        }

        public string AccountId //成员账号
        {
            get { return _accountId; }
            set
            {
                if (_accountId != value)
                {
                    _accountId = value;
                    OnPropertyChanged(nameof(AccountId));
                }
            }
        }

        public int Role //成员类型
        {
            get { return _role; }
            set
            {
                if (_role != value)
                {
                    _role = value;
                    OnPropertyChanged(nameof(Role));
                }
            }
        }

        public string RoleString //成员角色标识
        {
            get { return _roleString; }
            set
            {
                if (_roleString != value)
                {
                    _roleString = value;
                    OnPropertyChanged(nameof(RoleString));
                }
            }
        }
        public Visibility RoleVisibility
        {
            get { return _roleVisibility; }
            set
            {
                if (_roleVisibility != value)
                {
                    _roleVisibility = value;
                    OnPropertyChanged(nameof(RoleVisibility));
                }
            }
        }

        /// <summary>
        /// Usually written by the MemberName setter, but may also be assigned directly, which
        /// overrides the derived value until the name next changes.
        /// </summary>
        public string FirstName // 成员姓名的首个字
        {
            get { return _firstName; }
            set
            {
                if (_firstName != value)
                {
                    _firstName = value;
                    OnPropertyChanged(nameof(FirstName));
                }
            }
        }

        public int IsMic //麦克风开启与否
        {
            get { return _isMic; }
            set
            {
                if (_isMic != value)
                {
                    _isMic = value;
                    OnPropertyChanged(nameof(IsMic));
                }
            }
        }

        /// <summary>
        /// MembersListItem copies MicLev into its meter once on load; after that, levels come from
        /// XRTC callbacks rather than from this property.
        /// </summary>
        public int MicLev // 成员音量大小
        {
            get { return _micLev; }
            set
            {
                if (_micLev != value)
                {
                    _micLev = value;
                    OnPropertyChanged(nameof(MicLev));
                }
            }
        }

        public int IsCamera // 摄像头是否开启
        {
            get { return _isCamera; }

            set
            {
                if (_isCamera != value)
                {
                    _isCamera = value;
                    OnPropertyChanged(nameof(IsCamera));
                }
            }
        }
        /// <summary>
        /// 修改时间
        /// </summary>
        public long ModifyTime
        {
            get
            {
                // Returns 0 while the stored time is 0 or negative, and otherwise the offset from
                // StartUpTime. For example, a stored 1500 with StartUpTime 1000 reads as 500.
                return _modifyTime > 0 ? _modifyTime - GlobalMeetingInfo.Meeting.StartUpTime : 0;
            }
            set
            {
                // The setter compares against the stored absolute value, not against the offset
                // the getter returns.
                if (_modifyTime != value)
                {
                    _modifyTime = value;
                    OnPropertyChanged(nameof(ModifyTime));
                }
            }
        }

        public int IsClient
        {
            get { return _isClient; }
            set
            {
                if (_isClient != value)
                {
                    _isClient = value;
                    OnPropertyChanged(nameof(IsClient));
                }
            }
        }

        public int IsWait
        {
            get { return _isWait; }
            set
            {
                if (_isWait != value)
                {
                    _isWait = value;
                    OnPropertyChanged(nameof(IsWait));
                }
            }
        }

        public int IsFocusVideo // 是否焦点
        {
            get { return _isFocusVideo; }
            set
            {
                if (_isFocusVideo != value)
                {
                    _isFocusVideo = value;
                    OnPropertyChanged(nameof(IsFocusVideo));
                }
            }
        }

        public int IsShare // 是否屏幕共享中
        {
            get { return _isShare; }
            set
            {
                if (_isShare != value)
                {
                    _isShare = value;
                    OnPropertyChanged(nameof(IsShare));
                }
            }
        }

        public long EnterMeetingTime
        {
            get
            {
                // There is no guard for an unset value: with _enterMeetingTime 0 and StartUpTime
                // 1000, the getter returns -1000.
                return _enterMeetingTime - GlobalMeetingInfo.Meeting.StartUpTime;
            }
            set

            {
                // Stored without a change check or notification, so bound views see the new value
                // only when they next query the property.
                _enterMeetingTime = value;
            }
        }

        /// <summary>
        /// Starts at 0 and notifies on change like the other properties.
        /// </summary>
        public long Sort
        {
            get { return _sort; }
            set
            {
                if (_sort != value)
                {
                    _sort = value;
                    OnPropertyChanged(nameof(Sort));
                }
            }
        }
    }
}
