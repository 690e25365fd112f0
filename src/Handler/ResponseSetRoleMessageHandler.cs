/*
 * Shows a top tip telling whether setting a co-host role succeeded, chosen from the targetRole and
 * result fields of the reply.
 */
using System;
using lansaTor.Controllers;
using lansaTor.Models;
using log4net;

namespace lansaTor.Handler
{
    public class ResponseSetRoleMessageHandler : IMessageHandler
    {
        private static ResponseSetRoleMessageHandler _instance;
        private static readonly object LockObject = new();

        private ResponseSetRoleMessageHandler()
        {
        }

        public static ResponseSetRoleMessageHandler GetInstance()
        {
            if (_instance != null) return _instance;
            lock (LockObject)
            {
                if (_instance == null) _instance = new ResponseSetRoleMessageHandler();
            }

            return _instance;
        }


        public void ProcessMessage(EventArgs eventArgs)
        {
            MessageEventArgs e = (MessageEventArgs)eventArgs;
            int targetRole = e.data["targetRole"];
            bool result = e.data["result"];
            // Only replies whose target role passes RoleEnumHelper.IsLianXiHost produce a tip;
            // replies for any other role are read and then ignored.
            if (RoleEnumHelper.IsLianXiHost(targetRole))
            {
                // Each branch shows its own success or failure text with the same argument 3.
                if (result)
                {
                    InternalEvents.TriggerMainWindowTopTipChanged("设为联席主持人成功",3);
                }
                else
                {
                    InternalEvents.TriggerMainWindowTopTipChanged("设为联席主持人失败",3);
                }
            }
        }
    }
}
