namespace lansaTor.TipsModule
{
    /// <summary>
    /// 顶部提示样式，取值即 TopTips.SetMessage 的 type：
    /// 0 普通（信息图标），1 警告图标带关闭按钮，2 加载中图标。
    /// </summary>
    public enum TipType
    {
        NormalWithTime = 0,
        NormalWithout = 1,
        WarningWithout = 2
    }
}
