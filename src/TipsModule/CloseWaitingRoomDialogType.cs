namespace lansaTor.TipsModule
{
    /// <summary>
    /// CloseWaitingRoomDialog.Init 的类型：0 关闭等候室，1 全部移除，3 全部准入。
    /// </summary>
    public static class CloseWaitingRoomDialogType
    {
        public const int CLOSE_NOT_REMOVE = 0;
        public const int REMOVE = 1;
        public const int REMOVE_AND_ENTER = 3;
    }
}
