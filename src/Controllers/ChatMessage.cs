/*
 * Holds one chat entry and derives WPF Visibility values from its sender and target ids, compared
 * with GlobalMeetingInfo.LocalAccountId, so a view can show the parts that fit each message. A
 * target id of 0 marks a message to everyone, and a positive one marks a private message.
 */
using System.Windows;

namespace lansaTor.Controllers
{
    public class ChatMessage
    {
        /// <summary>
        /// A value of 0 means everyone (see ChatToAll), and a positive value names one recipient.
        /// </summary>
        public long targetAccountId { get; set; }
        public string targetAccountName { get; set; }
        public string fromAccountId { get; set; }
        public string fromAccountName { get; set; }
        public string msgType { get; set; }
        public string msg { get; set; }
        public int rowid { get; set; }
        public string msgStatus { get; set; }
        public string iconColor { get; set; }
        public string SendTime { get; set; }
        /// <summary>
        /// 时间戳
        /// </summary>
        public long timeStamp { get; set; }
        /// <summary>
        ///  发送的信息
        /// </summary>
        public Visibility SendMsg
        {
            get {
                // Uses ordinal string Equals, so fromAccountId must be set before this is read or
                // it throws. ReceiveMessage is the exact opposite, so exactly one of the two is
                // Visible.
                if (this.fromAccountId.Equals(GlobalMeetingInfo.LocalAccountId))
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            // Empty setters throw away any value assigned to them, and the getter always
            // recomputes it from the ids.
            set { }
        }
        /// <summary>
        /// 收到的信息
        /// </summary>
        public Visibility ReceiveMessage
        {
            get
            {
                if (this.fromAccountId.Equals(GlobalMeetingInfo.LocalAccountId))
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
            set { }
        }
        /// <summary>
        /// 其他人对我说的
        /// </summary>
        public Visibility SingleChatToMe
        {
            get
            {
                // The numeric target is turned into decimal text first. For example, 1024 becomes
                // "1024", which matches a local id of "1024" but not "01024".
                if (this.targetAccountId.ToString().Equals(GlobalMeetingInfo.LocalAccountId))
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            set { }
        }
        //我对其他人说的
        public Visibility SingleChatToAttendee
        {
            get
            {
                // A group message sent from this account stays hidden here, because its target is
                // 0.
                if (this.fromAccountId.Equals(GlobalMeetingInfo.LocalAccountId) && this.targetAccountId > 0)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            set { }
        }
        // 群聊
        public Visibility ChatToAll
        {
            get
            {
                if (this.targetAccountId==0)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            set { }
        }
        public string GetString()
        {
            // Builds a "name -- value" dump with one field per line. msgType, rowid, msgStatus and
            // SendTime are left out.
            string tag = "targetAccountId -- " + this.targetAccountId.ToString();
            tag += "\ntargetAccountName -- " + this.targetAccountName;
            tag += "\nfromAccountId -- " + this.fromAccountId;
            tag += "\nfromAccountName -- " + this.fromAccountName;
            tag += "\nmsg -- " + this.msg;
            tag += "\nSendMsg -- " + this.SendMsg.ToString();
            tag += "\niconColor -- " + this.iconColor;
            tag += "\ntimeStamp -- " + this.timeStamp.ToString();
            tag += "\nReceiveMessage -- " + this.ReceiveMessage.ToString();
            return tag;
        }

        public string FirstName {
            get
            {
                // Names of length 0 or 1 come back unchanged. A null fromAccountName throws.
                if (this.fromAccountName.Length >= 2)
                {
                    return Common.Utils.StringUtil.GetSubStringName(this.fromAccountName);
                }
                return this.fromAccountName;
            }
            set { }
        }

        /// <summary>
        /// Unlike the computed visibilities, this one is stored and starts Collapsed.
        /// </summary>
        public Visibility TimeVisiblity { get; set; } = Visibility.Collapsed;

    }
}
