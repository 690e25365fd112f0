using System;

namespace lansaTor.Controllers
{
    /// <summary>
    /// accountId is a string, while tjUserId and joinTime are long.
    /// </summary>
    public class WaitJoinEventArgs : EventArgs
    {
        //再支持 --- 创建者
        public string accountId { get; set; }
        //再支持 --- 指挥官userId 本人才有
        public long tjUserId { get; set; }
        //再支持 --- bizVer 客户端判断是否支持某功能 本人才有
        public string bizVer { get; set; }
        //再支持 --- 加入时间
        public long joinTime { get; set; }
        //再支持 --- 实名
        public string realName { get; set; }
        //再支持 --- 角色
        public int role { get; set; }
        //再支持 --- 设备类型
        public int deviceType { get; set; }
    }
}
