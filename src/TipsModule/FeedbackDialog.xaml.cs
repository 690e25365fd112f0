/*
 * Shows a feedback window with up to three QR codes in a carousel plus a tip line, both read from
 * the server's system config. The constructor starts two background requests against a host
 * derived from the RTC websocket URL. One fetches the QR list; its entries are encoded into
 * bitmaps and added to the bound Images collection on the UI thread. The other fetches the tip
 * text, exposed through BottomTips with change notification. The previous and next arrows rotate
 * Images rather than moving an index. Each entry's ImgIndex (its original position, or -1 for a
 * grey padding slot) decides when an arrow hides.
 */
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ZXing;
using ZXing.QrCode;
using ZXing.Windows.Compatibility;
using Color = System.Windows.Media.Color;

namespace lansaTor.TipsModule
{
    /// <summary>
    /// FeedbackDialog.xaml 的交互逻辑
    /// </summary>
    public partial class FeedbackDialog : Window, INotifyPropertyChanged
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(FeedbackDialog));
        private string _bottomTips;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged so bindings that use this window as DataContext refresh. With no
        /// subscribers it does nothing.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Assigned from a worker thread by GetBottomTips. WPF bindings accept property-change
        /// notifications for scalar properties raised off the UI thread.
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
        /// Carousel slots in display order. Because the list is rotated, position in the collection
        /// is what the view shows, and ImgIndex keeps each code's original position.
        /// </summary>
        public ObservableCollection<QrCodeInfo> Images { get; set; }

        public FeedbackDialog()
        {
            InitializeComponent();
            this.DataContext = this;
            Images = new ObservableCollection<QrCodeInfo>();
            // Both loaders return immediately and finish on worker threads, so the window can
            // appear before the codes and tips arrive.
            GetQrCode();
            GetBottomTips();
        }

        private void Close_Window(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Moves the last entry to the front, stepping the carousel back by one. Both arrows are
        /// first made visible. The previous arrow is then hidden if the front entry before rotating
        /// has ImgIndex 0 or less, meaning the first code or the padding slot. For example, [A 0, B
        /// 1, pad -1] hides it and becomes [pad, A, B].
        /// </summary>
        private void Previous_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PreBtn.Visibility = Visibility.Visible;
            NxtBtn.Visibility = Visibility.Visible;
            if (Images.Count == 0 || Images.FirstOrDefault().ImgIndex <= 0)
            {
                PreBtn.Visibility = Visibility.Hidden;
            }
            if (Images.Count != 0)
            {
                var item = Images.LastOrDefault();
                Images.Remove(item);
                Images.Insert(0, item);
            }
        }

        /// <summary>
        /// Moves the first entry to the end. The next arrow hides in two cases: when the last entry
        /// before rotating already holds the highest index, or when, after rotating, the padding
        /// slot or first code has reached the end. For example, with [pad -1, A 0, B 1], 1 &gt;= 2
        /// is false; rotating gives [A, B, pad], and pad's -1 &lt;= 0 hides the arrow.
        /// </summary>
        private void Next_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PreBtn.Visibility = Visibility.Visible;
            NxtBtn.Visibility = Visibility.Visible;
            if (Images.Count == 0 || Images.LastOrDefault().ImgIndex >= Images.Count - 1)
            {
                NxtBtn.Visibility = Visibility.Hidden;
            }

            if (Images.Count != 0)
            {
                var item = Images.FirstOrDefault();
                Images.Remove(item);
                Images.Add(item);
            }
            if (Images.Count == 0 || Images.LastOrDefault().ImgIndex <= 0)
            {
                NxtBtn.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Loads the FX_QRCODE_URLS config on a worker thread. The URL is built from the RTC URL's
        /// host and port, with ws/wss mapped to http/https, and the session and biz ids are sent as
        /// headers.
        /// </summary>
        private void GetQrCode()
        {
            Task.Run(() =>
            {
                try
                {
                    var Url = RtcMessageController.RtcUrlParam.url;
                    var uri = new UriBuilder(Url);
                    uri.Scheme = uri.Scheme.Replace("wss", "https");
                    uri.Scheme = uri.Scheme.Replace("ws", "http");
                    var hosturl = uri.Scheme + "://" + uri.Host + ":" + uri.Port + "/user/sys/getSysConfig?configKey=FX_QRCODE_URLS";
                    Dictionary<string, string> customHeaders = new Dictionary<string, string>()
                    {
                        {"X-Session-Id",GlobalMeetingInfo.RpcParam.sessionId},
                        {"X-Biz-Id",GlobalMeetingInfo.RpcParam.XBizId},
                        {"X-BIZ-VER","1.9.0009"}
                    };
                    var response = HttpHelper.HttpGet(hosturl, customHeaders: customHeaders); //发送请求, 获取返回的信息response
                    _log.Info($"GetAccountInfo result:{response}");
                    // biz is read as object and turned back into text by ToString so it can be
                    // parsed as a list. A null, empty or malformed response throws on the next
                    // lines, ends in the catch block, and leaves Images empty.
                    var configResponse = JsonConvert.DeserializeObject<ApiResponse<Object>>(response); //将返回的Json转换为对象,方便读取其中的数据.

                    if (configResponse.retcode == "000000")
                    {
                        // Images is bound to the view, so it is only changed on the UI thread.
                        Dispatcher.Invoke(() =>
                        {
                            var groupList = JsonConvert.DeserializeObject<List<GroupInfo>>(configResponse.biz.ToString());
                            // Only the first three groups are kept. IndexOf gives each one
                            // ImgIndex 0 to 2, which the arrow handlers compare against.
                            if (groupList.Count > 3)
                            {
                                groupList = groupList.GetRange(0, 3);
                            }
                            groupList.ForEach(item =>
                            {
                                Images.Add(new QrCodeInfo()
                                {
                                    QrCode = GetBarcode(item.picUrl),
                                    QrName = item.title,
                                    BackColor = "#FFFFFF",
                                    ImgIndex = groupList.IndexOf(item)
                                });
                            });
                        });
                    }
                    else
                    {
                        var errorMsg = configResponse.desc; //错误信息
                        _log.Error($"Failed to getSysConfig，errorMsg:{errorMsg}");
                        MessageBox.Show(errorMsg ?? "", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    // Runs after either branch, so it also runs after a non-success retcode. With
                    // exactly one code, both arrows are hidden. With an even count, including
                    // zero, a grey slot with ImgIndex -1 is put in front and the previous arrow
                    // starts hidden. For example, two codes become [pad, A, B].
                    Dispatcher.Invoke(() =>
                    {
                        if (Images.Count == 1)
                        {
                            PreBtn.Visibility = Visibility.Hidden;
                            NxtBtn.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            QrCodeInfo impty = new QrCodeInfo()
                            {
                                BackColor = "#ebebeb",
                                ImgIndex = -1
                            };
                            if (Images.Count % 2 == 0)
                            {
                                Images.Insert(0, impty);
                                PreBtn.Visibility = Visibility.Hidden;
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    _log.Error("GetQrCode---ErrorMsg" + ex.ToJson(Newtonsoft.Json.Formatting.None));
                }
            }).LogExceptions();
        }

        /// <summary>
        /// Same request shape as GetQrCode but with key FX_QRCODE_TIPS; biz is the tip text itself.
        /// BottomTips changes only on success, so after a failure it keeps its earlier value, which
        /// is initially null.
        /// </summary>
        private void GetBottomTips()
        {
            Task.Run(() =>
            {
                try
                {
                    var Url = RtcMessageController.RtcUrlParam.url;
                    var uri = new UriBuilder(Url);
                    uri.Scheme = uri.Scheme.Replace("wss", "https");
                    uri.Scheme = uri.Scheme.Replace("ws", "http");
                    var hosturl = uri.Scheme + "://" + uri.Host + ":" + uri.Port + "/user/sys/getSysConfig?configKey=FX_QRCODE_TIPS";
                    Dictionary<string, string> customHeaders = new Dictionary<string, string>()
                    {
                        {"X-Session-Id",GlobalMeetingInfo.RpcParam.sessionId},
                        {"X-Biz-Id",GlobalMeetingInfo.RpcParam.XBizId},
                        {"X-BIZ-VER","1.9.0009"}
                    };
                    var response = HttpHelper.HttpGet(hosturl, customHeaders: customHeaders); //发送请求, 获取返回的信息response
                    _log.Info($"GetAccountInfo result:{response}");
                    var configResponse = response.ToEntity<ApiResponse<string>>();

                    if (configResponse != null && configResponse.retcode == "000000")
                    {
                        BottomTips = configResponse.biz;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("GetBottomTips---ErrorMsg" + ex.ToJson(Newtonsoft.Json.Formatting.None));
                }
            }).LogExceptions();
        }

        /// <summary>
        /// Encodes text as a 160 by 160 QR code with no quiet-zone margin, writes it as PNG into
        /// memory and returns a WPF bitmap. Position is rewound so the decoder reads from the
        /// start. OnLoad makes EndInit read the whole stream, which is needed because the stream is
        /// disposed when the using block ends.
        /// </summary>
        private WriteableBitmap GetBarcode(string text)
        {
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions
                {
                    CharacterSet = "UTF-8",
                    Height = 160,
                    Width = 160,
                    Margin = 0
                }
            };

            using (MemoryStream stream = new MemoryStream())
            {
                writer.Write(text).Save(stream, ImageFormat.Png);
                stream.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = stream;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                return new WriteableBitmap(bitmapImage);
            }
        }
    }
    /// <summary>
    /// One carousel slot. ImgIndex is the code's original position; -1 marks the padding slot,
    /// which has no QrCode or QrName.
    /// </summary>
    public class QrCodeInfo
    {
        public WriteableBitmap QrCode { get; set; }

        public string QrName { get; set; }

        public string BackColor { get; set; }

        public int ImgIndex { get; set; }
    }

    /// <summary>
    /// One entry of the FX_QRCODE_URLS list: picUrl is the text encoded into the QR code, and title
    /// is its caption.
    /// </summary>
    public class GroupInfo
    {
        public string picUrl { get; set; }

        public string title { get; set; }
    }
}
