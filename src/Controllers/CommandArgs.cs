/*
 * Pairs a command string with an untyped data object.
 */
namespace lansaTor.Controllers
{
    public class CommandArgs
    {
        public string command { get; set; }
        public object data { get; set; }
    }
}
