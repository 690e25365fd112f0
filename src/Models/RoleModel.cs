/*
 * Defines the numeric participant roles and extension helpers that classify a raw int role without
 * converting it to the enum. Roles 2 and 3 count as host, 4 and 5 pass IsLianXiHost, and 8 and 9
 * count as attendee. GetRoleStr builds the label shown after a name from the first two checks.
 */
using System;

namespace lansaTor.Models
{
    /// <summary>
    /// 参会者角色ENUM
    /// </summary>
    public enum RoleEnum
    {
        /// <summary>
        /// App用户创建会议
        /// </summary>
        Creator = 1,

        /// <summary>
        /// 主演讲者
        /// </summary>
        MainSpeaker = 2,

        /// <summary>
        /// 联席主持人被上级主持人授权
        /// </summary>
        InferiorMainSpeaker = 3,

        /// <summary>
        /// 会议视频焦点
        /// </summary>
        Focus = 8,

        /// <summary>
        /// 与会者
        /// </summary>
        Attendee = 9,
    }

    public static class RoleEnumHelper
    {
        /// <summary>
        /// Throws ArgumentException for any int that is not a declared member, for example 4 or 5,
        /// even though the int helpers below accept those values.
        /// </summary>
        public static RoleEnum GetEnumValue(int intValue)
        {
            if (Enum.IsDefined(typeof(RoleEnum), intValue))
            {
                return (RoleEnum)intValue;
            }
            else
            {
                throw new ArgumentException($"Invalid enumeration value:{intValue}");
            }
        }

        /// <summary>
        /// 顶级主持人
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        public static bool IsHost(this int role)
        {
            if (role == (int)RoleEnum.InferiorMainSpeaker || role == (int)RoleEnum.MainSpeaker)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 联席主持人（可以被顶级主持人授权）
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        public static bool IsLianXiHost(this int role)
        {
            if (role == 4 || role == 5)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 与会者
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        public static bool IsAttendee(this int role)
        {
            if (role == (int)RoleEnum.Focus || role == (int)RoleEnum.Attendee)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 会议中的主持人
        /// </summary>
        /// <returns></returns>
        public static bool IsCreator(int role)
        {
            // Returns true only for 1, 3, 5 and 9; every other value, including 2, gives false.
            switch (role)
            {
                case (int)RoleEnum.Creator:
                case (int)RoleEnum.InferiorMainSpeaker:
                case 5:
                case (int)RoleEnum.Attendee:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The host check runs first. Example: role 2 gives the host label, role 4 gives the
        /// co-host label, and roles 8 or 9 give an empty string.
        /// </summary>
        internal static string GetRoleStr(int role)
        {
            if (IsHost(role))
            {
                return "(主持人)";
            }

            if (IsLianXiHost(role))
            {
                return "(联席主持人)";
            }

            return "";
        }
    }
}
