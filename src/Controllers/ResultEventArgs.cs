/*
 * Two event data types that report success or failure with a message. EnterMeetEventArgs is for
 * entering a meeting and also carries a target account id, which lets replies for a different
 * account be ignored.
 */
namespace lansaTor.Controllers
{
    /// <summary>
    /// 操作结果
    /// </summary>
    public class ResultEventArgs : System.EventArgs
    {
        public bool result { get; set; }
        public string msg { get; set; }
    }
    /// <summary>
    /// 进入会议的结果
    /// </summary>
    public class EnterMeetEventArgs : System.EventArgs
    {
        public bool result { get; set; }
        public string msg { get; set; }
        /// <summary>
        /// 设置此参数后，如果服务器返回当前账号id和targetAccountId不一样的结果，就忽略这个返回
        /// </summary>
        public long targetAccountId { get; set; }
    }
}
