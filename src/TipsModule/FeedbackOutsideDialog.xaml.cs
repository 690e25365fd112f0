/*
 * Shows a feedback prompt whose text is loaded on a worker thread from the server's
 * FX_QRCODE_EXTERNAL_TIPS config and bound through BottomTips. The request is built from the RTC
 * websocket URL's host and port, with the same headers as FeedbackDialog uses. The link sends a
 * Notify_Show_Client_Service command and closes the window; cancel only closes it.
 */
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace lansaTor.TipsModule
{
    /// <summary>
    /// FeedbackOutsideDialog.xaml 的交互逻辑
    /// </summary>
    public partial class FeedbackOutsideDialog : Window, INotifyPropertyChanged
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(FeedbackOutsideDialog));
        private string _bottomTips;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies bindings that a property changed. With no subscribers it does nothing.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Assigned from the worker thread in GetTips; WPF bindings accept scalar property-change
        /// notifications raised off the UI thread.
        /// </summary>
        public string BottomTips
        {
            get { return _bottomTips; }
            set
            {
                _bottomTips = value;
                OnPropertyChanged("BottomTips");
            }
        }

        /// <summary>
        /// The window is its own DataContext so the XAML can bind BottomTips. GetTips returns
        /// immediately, so the text can appear after the window is shown.
        /// </summary>
        public FeedbackOutsideDialog()
        {
            InitializeComponent();
            this.DataContext = this;
            GetTips();
        }

        private void GetTips()
        {
            Task.Run(() =>
            {
                try
                {
                    var Url = RtcMessageController.RtcUrlParam.url;
                    var uri = new UriBuilder(Url);
                    uri.Scheme = uri.Scheme.Replace("wss", "https");
                    uri.Scheme = uri.Scheme.Replace("ws", "http");
                    // ws and wss are mapped to http and https. Host and port come from the RTC
                    // URL, and the path and key are fixed.
                    var hosturl = uri.Scheme + "://" + uri.Host + ":" + uri.Port + "/user/sys/getSysConfig?configKey=FX_QRCODE_EXTERNAL_TIPS";
                    Dictionary<string, string> customHeaders = new Dictionary<string, string>()
                    {
                        {"X-Session-Id",GlobalMeetingInfo.RpcParam.sessionId},
                        {"X-Biz-Id",GlobalMeetingInfo.RpcParam.XBizId},
                        {"X-BIZ-VER","1.9.0009"}
                    };
                    var response = HttpHelper.HttpGet(hosturl, customHeaders: customHeaders); //发送请求, 获取返回的信息response
                    _log.Info($"GetAccountInfo result:{response}");
                    var configResponse = response.ToEntity<ApiResponse<string>>();

                    // A null entity or a retcode other than 000000 leaves BottomTips as it was.
                    // Exceptions from the request or parsing are logged in the catch below.
                    if (configResponse != null && configResponse.retcode == "000000")
                    {
                        BottomTips = configResponse.biz;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("GetTips---ErrorMsg" + ex.ToJson(Newtonsoft.Json.Formatting.None));
                }
            }).LogExceptions();
        }

        private void link_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The command is sent before Close. This class has a public constructor and no shared
            // instance, so each dialog is its own window.
            CommandController.SendCommandToElectronServer(new CommandArgs() { command = "Notify_Show_Client_Service" }, true);
            Close();
        }

        private void cancel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
