namespace lansaTor.SystemMonitor
{
    /// <summary>
    /// App.StartType 的取值：1 正常拉起，2 独立模式（测试登录），SALOG 为单独打包的 salog 应用。
    /// </summary>
    public enum StartTypeEnum
    {
        SALOG = 3
    }
}
