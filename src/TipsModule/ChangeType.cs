namespace lansaTor.TipsModule
{
    /// <summary>
    /// 顶部提示的变更类型，作为 TriggerMainWindowTopTipChanged 的 duration 传入。
    /// </summary>
    public enum ChangeType
    {
        /// <summary>
        /// 新增提示，显示默认的 3 秒
        /// </summary>
        Add = 3
    }
}
