namespace lansaTor.SettingModule
{
    /// <summary>
    /// 音频处理开关的取值（AudioControl.EnableVoiceEnhance/Gain/Receipt）：0 关闭，1 开启。
    /// </summary>
    public static class EnableAndDisableLorriRoMRC
    {
        public const int eDisable = 0;
        public const int eEnable = 1;
    }
}
