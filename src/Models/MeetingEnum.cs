namespace lansaTor.Models
{
    /// <summary>
    /// 会议类型（Meeting.MeetingType）
    /// </summary>
    public enum MeetingEnum
    {
        /// <summary>
        /// 线上会议
        /// </summary>
        Online
    }
}
