namespace lansaTor.TipsModule
{
    /// <summary>
    /// 顶部提示的类型，取值与 TopTips.SetMessage 的 type 一致（1、3 为警告样式，带关闭按钮）。
    /// </summary>
    public static class TopTipsType
    {
        /// <summary>
        /// 作为 TriggerMainWindowTopTipChanged 的第二个参数（duration）传入时即默认的显示 3 秒。
        /// </summary>
        public const int Warning = 3;
    }
}
