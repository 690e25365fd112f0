/*
 * Event data for one account's name change. It holds the new and previous names, the examine kind
 * listed below and a boolean outcome.
 */
namespace lansaTor.Controllers
{
    public class MsgNameChangeEventArgs : System.EventArgs
    {
        public long accountId { get; set; }
        public string name { get; set; }
        public string originalName { get; set; }
        //modify-name-detail（需要审核的换名提醒-申请人展示详情拼接）
        //accept-name-detail（同意换名）
        //reject-name-detail（拒绝换名）
        //modify-name-detail-congral（换名成功-申请人展示详情拼接）
        //modify-name-detail-failed（换名失败-申请人展示详情拼接）
        public string examine { get; set; }
        public bool result { get; set; }
    }
}
