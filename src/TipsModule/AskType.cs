namespace lansaTor.TipsModule
{
    /// <summary>
    /// 主持人请求开启设备的类型，取值与 AskOpenDialog.Init 一致（0 麦克风，其他为摄像头）。
    /// </summary>
    public enum AskType
    {
        ASK_AUDIO = 0,
        ASK_CAMERA = 1
    }
}
