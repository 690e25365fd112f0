/*
 * Reads processor data through WMI on a background thread and shows it in a label.
 * GetCPUMaxFrequencyAsync moves DoWork off the UI thread, and DoWork marshals each label update
 * back to the dispatcher.
 */
using System;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace lansaTor.SettingModule
{
    /// <summary>
    /// QualityTest.xaml 的交互逻辑
    /// </summary>
    public partial class QualityTest : UserControl
    {
        public QualityTest()
        {
            InitializeComponent();
        }

        public async Task GetCPUMaxFrequencyAsync()
        {
            await Task.Run(() =>
            {
                DoWork();
            }); 
        }

        private void DoWork()
        {
            try
            {
                ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_Processor"); // 你也可以使用SELECT CurrentClockSpeed FROM WIN32_Processor来获取实时时钟
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);

                // One result per processor. Each overwrites the label, so with several processors
                // the last one is shown.
                foreach (ManagementObject obj in searcher.Get())
                {
                    Console.WriteLine("CPU主频： " + obj["CurrentClockSpeed"].ToString());
                    // The label belongs to the UI thread. Invoke blocks this worker until the
                    // update is done.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        CpuFrequencyLabel.Content = "CPU主频： " + obj["CurrentClockSpeed"].ToString();
                    });
                }
            }
            catch (ManagementException e)
            {
                Console.WriteLine("An error occurred while querying for WMI data: " + e.Message);
            }
        }
    }
}
