/*
 * Keeps a process-wide, lock-guarded roster of room members keyed by user ID, plus the local
 * user's ID, name and mute flags. Members are held as XUserInfo value structs in one list, and
 * their IDs are mirrored in a second list that serves as the membership check; inside the lock,
 * both lists change together. Readers get copies, so callers never hold references into the
 * roster. Update methods find a member by a linear scan, write the changed struct back into its
 * slot, and return 0 on a match or -1 otherwise, while add and remove also forward the change to
 * GlobalMeetingInfo.Meeting outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using lansaTor.Controllers;
using lansaTor.Models;

namespace lansaTor.XrtcWrapper
{
    /// <summary>
    /// Per-member snapshot. Because it is a struct, it is copied on assignment and when read from a
    /// List indexer, so changing a stored entry means reading it, editing the copy and writing it
    /// back.
    /// </summary>
    public struct XUserInfo
    {
        public string userId;
        public string userName;
        public string iconColor;
        public DateTime joinTime;

        public bool audioAvailable;
        public bool videoAvailable;

        public bool subStreamAvailable;

        /// <summary>
        /// A default-constructed struct has a null userId, so this is how callers tell a lookup
        /// miss from a real member; an empty string also counts as empty.
        /// </summary>
        public bool isEmpty()
        {
            return string.IsNullOrEmpty(userId);
        }

        /// <summary>
        /// Copies field by field, so a field added to the struct must also be added here and in
        /// Clear, or the copies built from it will leave that field at its default.
        /// </summary>
        public void copyFrom(XUserInfo xUserInfo)
        {
            userId = xUserInfo.userId;
            userName = xUserInfo.userName;
            iconColor = xUserInfo.iconColor;
            joinTime = xUserInfo.joinTime;
            audioAvailable = xUserInfo.audioAvailable;
            videoAvailable = xUserInfo.videoAvailable;
            subStreamAvailable = xUserInfo.subStreamAvailable;
        }

        public void Clear()
        {
            userId = null;
            userName = null;
            iconColor = null;
            // Resets to the default DateTime, the same value a freshly constructed struct holds.
            joinTime = new DateTime();
            audioAvailable = false;
            videoAvailable = false;
            subStreamAvailable = false;
        }
    }

    public static class XRTCRoomInfos
    {
        /// <summary>
        /// Guards both lists; the local-user properties are read and written outside it.
        /// </summary>
        private static object lockObject = new object();
        /// <summary>
        /// Holds the same IDs as m_XUserInfoList so Contains can test membership; GetXUserInfo and
        /// the update branch of AddOrUpdateXUserInfo rely on each listed ID having a matching info
        /// entry.
        /// </summary>
        private static List<string> m_XUserIdList = new List<string>();
        private static List<XUserInfo> m_XUserInfoList = new List<XUserInfo>();

        public static int RoomId { get; internal set; }
        public static string LocalUserId { get; internal set; }
        public static string LocalUserName { get; internal set; }

        /// <summary>
        /// Both start muted and change only through the availability updates for LocalUserId, which
        /// store the inverse of the reported availability.
        /// </summary>
        public static bool LocalVideoMuted { get; private set; } = true;
        public static bool LocalAudioMuted { get; private set; } = true;
        internal static bool LocalAudioStarted { get; set; } = false;

        public static bool isInRooms = false;

        /// <summary>
        /// 获取当前会议中的用户信息
        /// </summary>
        /// <returns>用户信息列表（副本）</returns>
        public static List<XUserInfo> GetXUserInfoList()
        {
            // Builds a new list of struct copies under the lock, so later roster changes do not
            // alter what the caller holds.
            List<XUserInfo> xUserInfoList = new List<XUserInfo>();
            lock (lockObject)
            {
                for (int i = 0; i < m_XUserInfoList.Count; i++)
                {
                    XUserInfo userInfo = new XUserInfo();
                    userInfo.copyFrom(m_XUserInfoList[i]);
                    xUserInfoList.Add(userInfo);
                }
            }
            return xUserInfoList;
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <returns>用户信息</returns>
        public static XUserInfo GetXUserInfo (string userId)
        {
            XUserInfo xUserInfo = new XUserInfo();
            lock (lockObject)
            {
                // On a miss the default struct is returned; callers check isEmpty() rather than
                // catching an error.
                if (m_XUserIdList.Contains(userId))
                {
                    // First() relies on the ID list and the info list holding the same members;
                    // with no matching info entry it would throw.
                    xUserInfo.copyFrom(
                        m_XUserInfoList.Where((XUserInfo info) =>
                        {
                            return info.userId == userId;
                        }).First());
                }
            }
            return xUserInfo;
        }



        /// <summary>
        /// 当前正在共享屏幕的用户信息
        /// </summary>
        /// <returns>共享屏幕的用户信息</returns>
        public static XUserInfo getScreenSharingUser() {
            XUserInfo subUser = new XUserInfo();
            lock (lockObject) {
                // Scans in list order, which is insertion order, and returns the first member
                // whose subStream flag is set; with none, an empty struct comes back.
                for (int i = 0; i < m_XUserInfoList.Count; i++) {
                    if (m_XUserInfoList[i].subStreamAvailable) {
                        subUser.copyFrom(m_XUserInfoList[i]);
                        break;
                    }
                }
            }
            return subUser;
        }

        /// <summary>
        /// 更改用户显示名称
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="newUserName">新的用户名</param>
        /// <returns>成功与否</returns>
        public static int UpdateUserName(string userId, string newUserName)
        {
            int ret = -1;  //表示用户不存在或非法参数
            int pos = -1;
            lock (lockObject)
            {
                for (int i = 0; i < m_XUserInfoList.Count; i++)
                {
                    if (m_XUserInfoList[i].userId.Equals(userId))
                    {
                        pos = i;
                        ret = 0;
                        // The indexer yields a copy, so the edited struct must be stored back at
                        // pos for the change to stick.
                        XUserInfo userInfo = m_XUserInfoList[pos];
                        userInfo.userName = newUserName;
                        m_XUserInfoList[pos] = userInfo;
                        break;
                    }
                }
            }
            // Runs outside the lock whether or not the member was found, so the local name is
            // updated even before the local user is in the roster.
            if (userId == LocalUserId)
            {
                LocalUserName = newUserName;
            }
            return ret;
        }

        /// <summary>
        /// 声音可用情况发生变化
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="available">true:可用  false:不可用</param>
        /// <returns></returns>
        internal static int UpdateAudioAvailable(string userId, bool available)
        {
            int ret = -1;  //表示用户不存在或非法参数
            int pos = -1;
            lock (lockObject)
            {
                for (int i = 0; i < m_XUserInfoList.Count; i++)
                {
                    if (m_XUserInfoList[i].userId.Equals(userId))
                    {
                        pos = i;
                        ret = 0;
                        XUserInfo userInfo = m_XUserInfoList[pos];
                        userInfo.audioAvailable = available;
                        m_XUserInfoList[pos] = userInfo;
                        break;
                    }
                }
            }
            if (userId == LocalUserId)
            {
                // Example: UpdateAudioAvailable(LocalUserId, true) returns 0 if the user is listed
                // and sets LocalAudioMuted to false; passing false sets it back to true.
                LocalAudioMuted = !available;
            }
            return ret;
        }

        /// <summary>
        /// 视频可用情况发生变化
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="available">true:可用  false:不可用</param>
        /// <returns></returns>
        internal static int UpdateVideoAvailable(string userId, bool available)
        {
            int ret = -1;  //表示用户不存在或非法参数
            int pos = -1;
            lock (lockObject)
            {
                for (int i = 0; i < m_XUserInfoList.Count; i++)
                {
                    if (m_XUserInfoList[i].userId.Equals(userId))
                    {
                        pos = i;
                        ret = 0;
                        XUserInfo userInfo = m_XUserInfoList[pos];
                        userInfo.videoAvailable = available;
                        m_XUserInfoList[pos] = userInfo;
                        break;
                    }
                }
            }
            if (userId == LocalUserId)
            {
                LocalVideoMuted = !available;
            }
            return ret;
        }

        /// <summary>
        /// 辅流可用情况发生变化
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="available">true:可用 false:不可用</param>
        /// <returns></returns>
        internal static int UpdateSubStreamAvailable(string userId, bool available)
        {
            // Unlike the audio and video updates, this touches no local-user state;
            // getScreenSharingUser reads the flag it sets.
            int ret = -1;  //表示用户不存在或非法参数
            int pos = -1;
            lock (lockObject)
            {
                for (int i = 0; i < m_XUserInfoList.Count; i++)
                {
                    if (m_XUserInfoList[i].userId.Equals(userId))
                    {
                        pos = i;
                        ret = 0;
                        XUserInfo userInfo = m_XUserInfoList[pos];
                        userInfo.subStreamAvailable = available;
                        m_XUserInfoList[pos] = userInfo;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// 添加一个成员，或更新成员信息（其中userInfo有userId用于成员的唯一标识）
        /// </summary>
        /// <param name="xUserInfo">用户信息</param>
        /// <returns>返回0更新成功，1添加成功，-1非法参数</returns>
        internal static int AddOrUpdateXUserInfo(XUserInfo xUserInfo)
        {
            int ret = -1;  //表示用户不存在或非法参数
            // A null or empty userId is rejected with -1 before any locking or forwarding.
            if (!xUserInfo.isEmpty())
            {
                lock (lockObject)
                {
                    if (m_XUserIdList.Contains(xUserInfo.userId))
                    {
                        // Overwrites every field of the stored entry, so a rejoin also replaces
                        // the availability flags and joinTime while keeping the member's position
                        // in the list.
                        int index = m_XUserInfoList.FindIndex((XUserInfo info) => { return info.userId == xUserInfo.userId; });
                        XUserInfo userInfo = m_XUserInfoList[index];
                        userInfo.copyFrom(xUserInfo);
                        m_XUserInfoList[index] = userInfo;
                        ret = 0;  //更新成功（重复进入会议）
                    }
                    else
                    {
                        XUserInfo userInfo = new XUserInfo();
                        userInfo.copyFrom(xUserInfo);
                        m_XUserInfoList.Add(userInfo);
                        // Both lists grow together so their memberships stay in step.
                        m_XUserIdList.Add(xUserInfo.userId);
                        ret = 1;  //用户添加成功（第一次进入会议）
                    }
                }
                // Called outside the lock on both add and update, passing true, so the meeting
                // model sees every accepted member.
                GlobalMeetingInfo.Meeting.AddOrUpdateAttendee(Attendee.InitFrom(xUserInfo), true);
            }
            return ret;
        }

        /// <summary>
        /// 移除指定的会议成员。
        /// </summary>
        /// <param name="userId">用户的唯一ID</param>
        /// <returns>=0:表示操作成功；其他表示操作失败</returns>
        internal static int RemoveXUserInfo(string userId)
        {
            int ret = -1;  //表示用户不存在或非法参数
            lock (lockObject)
            {
                if (m_XUserIdList.Contains(userId))
                {
                    // RemoveAll drops every info entry with this ID, while Remove below drops only
                    // the first matching ID.
                    m_XUserInfoList.RemoveAll((XUserInfo info) => { return info.userId == userId; });
                    m_XUserIdList.Remove(userId);
                    ret = 0;  //删除成功 
                }
            }
            // Forwarded even when the ID was not in the roster, so the meeting model is asked to
            // remove it either way.
            GlobalMeetingInfo.Meeting.RemoveAttendee(userId);
            return ret;
        }

        /// <summary>
        /// 清除成员列表
        /// </summary>
        internal static void RemoveAllXUserInfo()
        {
            // Empties only the two lists; the local-user properties, RoomId and the meeting model
            // are left as they are.
            lock (lockObject)
            {
                m_XUserInfoList.Clear();
                m_XUserIdList.Clear();
            }
        }
    }
}
