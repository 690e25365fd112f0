/*
 * Data for one role change: target account, new role, operator, tips flag.
 */
namespace lansaTor.Models
{
    public class ChangeRole
    {
        public long targetAccountId { get; set; }
        public int targetRole { get; set; }

        public string operatorAid { get; set; }

        public bool showTips { get; set; }
    }
}
