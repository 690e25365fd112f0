namespace lansaTor.Models
{
    /// <summary>
    /// This is not a [Flags] enum. 3, 5 and 9 look like CREATOR (1) plus another role, but ADMIN
    /// (10) is 8 + 2, so compare whole values.
    /// </summary>
    public enum RoleEnum
    {
        /// <summary>
        /// 主持人
        /// </summary>
        CREATOR = 1,
        /// <summary>
        /// 发起人
        /// </summary>
        INITIATOR = 2,
        /// <summary>
        /// 主持人发起人
        /// </summary>
        CREATOR_AND_INITIATOR = 3,
        /// <summary>
        /// 副发起人
        /// </summary>
        VICE_INITIATOR = 4,
        /// <summary>
        /// 主持人、副发起人
        /// </summary>
        CREATOR_AND_VICE_INITIATOR = 5,
        /// <summary>
        /// 参与者
        /// </summary>
        ATTENDEE = 8,
        /// <summary>
        /// 主持人参与者
        /// </summary>
        CREATOR_ATTENDEE = 9,
        /// <summary>
        /// 管理员
        /// </summary>
        ADMIN = 10,

    }
}
