/*
 * Event data for a role change: the account being changed, its new role number and the operator
 * who made the change.
 */
using System;

namespace lansaTor.Controllers
{
    public class MsgRoleChangeEventArgs : EventArgs
    {
        //会控设置目标操作者
        public string targetAccountId { get; set; }
        //切换到目标角色0：创建者（host）1：主持人（manager）2：与会者（atterdee）
        public int targetRole { get; set; }
        //会控设置操作者
        public string operatorAid { get; set; }
    }
}
