/*
 * Orders members in a fixed priority: the local account first, then hosts, sharers, focused video,
 * LianXiHost roles, and finally microphone and camera state. SortRet applies the rules in that
 * order and hands remaining ties to OnOffSort. It implements the non-generic IComparer, so it
 * takes untyped objects.
 */
using System.Collections;
using lansaTor.Controllers;
using log4net;
using lansaTor.Models;
using System;

namespace lansaTor.Members
{
    public class MemberComparer : IComparer
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MemberComparer));
        /// <summary>
        /// Read once when static fields are initialized and never refreshed, so LocalAccountId must
        /// already be set when this class is first used.
        /// </summary>
        private static string local = GlobalMeetingInfo.LocalAccountId.ToString();

        /// <summary>
        /// Returns 0 unless both arguments are MembersModel, so null or other items compare as
        /// equal to everything.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (x is MembersModel mmx)
            {
                if (y is MembersModel mmy)
                {
                    return SortRet(mmx, mmy);
                }
            }

            return 0;
        }
        /// <summary>
        /// Each rule returns as soon as it separates the pair. For example, a sharing host against
        /// a non-host sharer gives -1 at the host rule, before IsShare is read.
        /// </summary>
        private int SortRet(MembersModel memberX, MembersModel memberY)
        {
            // When both members match a rule, the following rules decide their order.
            if (memberX.AccountId == local && memberY.AccountId != local) return -1;
            if (memberY.AccountId == local && memberX.AccountId != local) return 1;

            if (RoleEnumHelper.IsHost(memberX.Role) && !RoleEnumHelper.IsHost(memberY.Role)) return -1;
            if (RoleEnumHelper.IsHost(memberY.Role) && !RoleEnumHelper.IsHost(memberX.Role)) return 1;

            // Only the value 1 counts as sharing or focused; 0, 2 or any other value is treated as
            // not set.
            if (memberX.IsShare == 1 && memberY.IsShare != 1) return -1;
            if (memberY.IsShare == 1 && memberX.IsShare != 1) return 1;

            if (memberX.IsFocusVideo == 1 && memberY.IsFocusVideo != 1) return -1;
            if (memberY.IsFocusVideo == 1 && memberX.IsFocusVideo != 1) return 1;

            // A LianXiHost ranks above a member without that role; when both or neither have it,
            // OnOffSort decides.
            if (RoleEnumHelper.IsLianXiHost(memberX.Role) || RoleEnumHelper.IsLianXiHost(memberY.Role))
            {
                if (RoleEnumHelper.IsLianXiHost(memberX.Role) && RoleEnumHelper.IsLianXiHost(memberY.Role))
                {
                    return OnOffSort(memberX, memberY);
                }
                else if (RoleEnumHelper.IsLianXiHost(memberX.Role)) return -1;
                else if (RoleEnumHelper.IsLianXiHost(memberY.Role)) return 1;
            }
            return OnOffSort(memberX, memberY);
        }

        /// <summary>
        /// 按照参会者的开关摄像头麦克风状态进行排序
        /// </summary>
        /// <param name="memberX"></param>
        /// <param name="memberY"></param>
        /// <returns></returns>
        private int OnOffSort(MembersModel memberX, MembersModel memberY)
        {
            // Mic and camera on come first, then mic only, then camera only, then neither. Within
            // the first three groups the newer ModifyTime comes first (X=5, Y=3 gives -1). The last
            // group is ordered by earlier EnterMeetingTime.
            if (memberX.IsMic == 1 && memberX.IsCamera == 1)
            {
                if (memberY.IsMic == 1 && memberY.IsCamera == 1)
                {
                    // The operands are reversed relative to the usual CompareTo order, which puts
                    // the larger ModifyTime first.
                    return memberY.ModifyTime.CompareTo(memberX.ModifyTime);
                }
                else
                {
                    return -1;
                }

            }
            else if (memberX.IsMic == 1)
            {
                // X has its mic on without its camera, so a Y with both on outranks it.
                if (memberY.IsMic == 1 && memberY.IsCamera == 1)
                {
                    return 1;
                }
                else if (memberY.IsMic == 1)
                {
                    return memberY.ModifyTime.CompareTo(memberX.ModifyTime);
                }
                else
                {
                    return -1;
                }

            }
            else
            {
                // X's mic is off here, so any Y with its mic on wins whatever the cameras are.
                if (memberY.IsMic == 1)
                {
                    return 1;
                }
                else if (memberX.IsCamera == 1 || memberY.IsCamera == 1)
                {
                    if (memberX.IsCamera == 1 && memberY.IsCamera == 1)
                    {
                        return memberY.ModifyTime.CompareTo(memberX.ModifyTime);
                    }
                    else
                    {
                        if (memberX.IsCamera == 1)
                        {
                            return -1;
                        }
                        else
                        {
                            return 1;
                        }
                    }
                }
                else
                {
                    // Neither member has mic or camera on. For example, X entered at 10 and Y at
                    // 20 gives -1, so earlier arrivals lead.
                    return memberX.EnterMeetingTime.CompareTo(memberY.EnterMeetingTime);
                }
            }
        }
    }
}
