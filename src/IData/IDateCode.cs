namespace lansaTor.IData
{
    /// <summary>
    /// 埋点事件编码
    /// </summary>
    public static class IDateCode
    {
        /// <summary>首次连接时 RTC WebSocket 断开</summary>
        public const string E3000000 = "E3000000";

        /// <summary>RTC 重连成功</summary>
        public const string E3000001 = "E3000001";

        /// <summary>RTC WebSocket 断开</summary>
        public const string P4000005 = "P4000005";

        /// <summary>媒体 SDK 尝试重连（onTryToReconnect）</summary>
        public const string P4000074 = "P4000074";
    }
}
