using System.Collections.Generic;
using System.Management;

namespace lansaTor.SystemMonitor
{
    /// <summary>
    /// 通过 WMI 查询本机信息。每个对象为一个字典，含该 WMI 类的全部属性（无值的属性值为 null）。
    /// </summary>
    public static class SystemMonitor
    {
        public static List<Dictionary<string, object>> QueryComputerSystem()
        {
            return Query("SELECT * FROM Win32_ComputerSystem");
        }

        public static List<Dictionary<string, object>> QueryOperatingSystem()
        {
            return Query("SELECT * FROM Win32_OperatingSystem");
        }

        public static List<Dictionary<string, object>> QueryNetworkAdapter()
        {
            return Query("SELECT * FROM Win32_NetworkAdapter");
        }

        private static List<Dictionary<string, object>> Query(string wql)
        {
            var result = new List<Dictionary<string, object>>();
            using var searcher = new ManagementObjectSearcher(wql);
            using var collection = searcher.Get();
            foreach (ManagementBaseObject obj in collection)
            {
                using (obj)
                {
                    var item = new Dictionary<string, object>();
                    foreach (var property in obj.Properties)
                    {
                        item[property.Name] = property.Value;
                    }
                    result.Add(item);
                }
            }

            return result;
        }
    }
}
