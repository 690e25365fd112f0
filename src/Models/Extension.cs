/*
 * Groups ClientConfig settings for two client kinds, win and winCpp.
 */
using Newtonsoft.Json;

namespace lansaTor.Models
{
    public class Extension
    {
        public ClientConfig win { set; get; }
        public ClientConfig winCpp { set; get; }
    }
}
