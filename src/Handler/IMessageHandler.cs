using System;

namespace lansaTor.Handler
{
    /// <summary>
    /// 消息处理接口
    /// </summary>
    public interface IMessageHandler
    {
        /// <summary>
        /// Electron消息处理
        /// </summary>
        /// <param name="eventArgs">消息事件</param>
        void ProcessMessage(EventArgs eventArgs);
       
    }
}
