/*
 * Starts and shuts down the meeting client process. OnStartup decodes the launch argument into
 * RpcParam, or, when there is none, takes it from a modal test login dialog and sets StartType to
 * 2. It then picks the environment from RpcParam's url, loads the matching embedded log4net config
 * and starts Sentry on a background task. After installing the unhandled-exception handlers, it
 * shows the main window and either opens the waiting room or starts loading and joins at once. The
 * WebSocket connections open on entering the room, or right away for the waiting room. A registry
 * value carries crash state across runs: Exit writes 1, and the Sentry CrashedLastRun callback
 * reads it, then resets it to 0.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.IData;
using lansaTor.Models;
using lansaTor.Statistic;
using lansaTor.XrtcWrapper;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Microsoft.WindowsAPICodePack.Taskbar;
using Newtonsoft.Json;
using Sentry;
using Sentry.Log4Net;
using lansaTor.TestLoginModule;

namespace lansaTor;

public partial class App : Application
{
    /// <summary>
    /// The application user model id, set on the taskbar manager in Prepare and again through
    /// SetProcessParentAppId.
    /// </summary>
    private const string AppModuleId = "com.syrara.lansator";
    private static readonly ILog? Log = LogManager.GetLogger(typeof(App));
    /// <summary>
    /// Keeps the first three and last four digits of any run of eleven digits, e.g. "12345678901"
    /// becomes "123****8901" through groups "123" and "8901"; a longer digit run has its first
    /// eleven digits matched.
    /// </summary>
    private static readonly Regex PhoneNumberRegex = new(@"(\d{3})\d{4}(\d{4})");
    private enum Environment
    {
        Develop,
        Test,
        Production,
    }
    
    /// <summary>
    /// Set once in OnStartup; the exception handlers read it to decide whether to show a message
    /// box.
    /// </summary>
    private Environment _currentEnvironment;
    /// <summary>
    /// Written only inside the Sentry CrashedLastRun callback, so it stays false until Sentry has
    /// called it.
    /// </summary>
    private bool CrashedLastRun { get; set; }
    /// <summary>
    /// Set to 2 in OnStartup when there are no launch arguments; ConnectWs then skips the desktop
    /// client connection.
    /// </summary>
    public int StartType { get; private set; } = 1;// 1-正常拉起  2-独立模式（无参数）
    /// <summary>
    /// Opt-in: read from the config file's IsNeedUploadLog (true/false); a missing key counts as
    /// false.
    /// </summary>
    public static bool IsNeedUploadLog { get; set; } = bool.Parse(ConfigFileUtil.GetValueByKey("IsNeedUploadLog") ?? "false");
    public string CurrentCaptionRightsServerURL
    {
        get
        {
            // Dereferences RpcParam, so it is only usable after OnStartup has assigned it.
            var currentCaptionRightsServerURL = RpcParam.webUrl + "/product";
            Log.Debug("[CaptionPurchase Debug]get current environment purchase link:" + currentCaptionRightsServerURL);
            return currentCaptionRightsServerURL;
        }
    }
    
    /// <summary>
    /// Switches the working directory to the entry assembly's folder so relative paths resolve
    /// beside the executable. It also stores the version in log4net's thread context under
    /// "Version" for log layouts to print.
    /// </summary>
    public App()
    {
        InitializeComponent();
        var directoryPath = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);
        if (directoryPath != null)
        {
            Directory.SetCurrentDirectory(directoryPath);
            Log.Info($"SetCurrentDirectory: {directoryPath}");
        }

        RenderOptions.ProcessRenderMode = RenderMode.Default;

        ThreadContext.Properties["Version"] = Assembly.GetEntryAssembly()?.GetName().Version.ToString();
    }
    
    private RpcParam? RpcParam { get; set; }

    /// <summary>
    /// Runs before any window is created. DPI awareness has to be set before windows exist to take
    /// effect for them.
    /// </summary>
    private void Prepare()
    {
        // 10.0.15063 and later get per-monitor v2 awareness, 6.3 up to that get per-monitor
        // awareness, and older systems get system-wide awareness.
        if (System.Environment.OSVersion.Version >= new Version(6, 3, 0)) // Windows 8,1（>=6.3）
        {
            if (System.Environment.OSVersion.Version >= new Version(10, 0, 15063)) // Windows 10 1703
            {
                NativeMethods.SetProcessDpiAwarenessContext(NativeMethods.DPI_AWARENESS_CONTEXT.PER_MONITOR_AWARE_V2);
            }
            else
            {
                NativeMethods.SetProcessDpiAwareness(NativeMethods.PROCESS_DPI_AWARENESS.Process_Per_Monitor_DPI_Aware);
            }
        }
        else // Windows Vista（<6.3）
        {
            NativeMethods.SetProcessDPIAware();
        }

        TaskbarManager.Instance.ApplicationId = AppModuleId;
        ThreadPool.GetMaxThreads(out var maxWorkThreads, out var maxIoThreads);
        // Caps worker threads at four per logical processor (8 processors gives 32) and keeps the
        // existing I/O thread limit.
        ThreadPool.SetMaxThreads(System.Environment.ProcessorCount * 4, maxIoThreads);

        SetProcessParentAppId(AppModuleId);

        // Exit, called from here on a duplicate, ends the process, so the statistics start never
        // runs for a second instance.
        CheckMultiRun();

        Statistic.Statistic.Start();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // The startup cache below converts the launcher's Unix-millisecond value to local time as
        // ticks/10000. This puts it on the same milliseconds-since-year-one scale as
        // DateTime.Now.Ticks/10000. A missing value stores just the epoch.
        RpcParam = ParseRpcParam(e.Args);
        
        // 记录应用启动时间（拉起参数中的时间）
        ObjCache<string, long>.SetCache("app_start_up" ,DateTimeOffset.FromUnixTimeMilliseconds(RpcParam?.startup ?? 0L).LocalDateTime.Ticks/10000);
        // 记录启动c#程序的初始时间
        ObjCache<string, long>.SetCache("app_load_start" ,DateTime.Now.Ticks/10000);
        
        // Runs after the timestamps are cached, so the DPI, thread-pool and duplicate checks do
        // not count toward the load start time.
        Prepare();

        // The login dialog is modal; its callback assigns RpcParam before ShowDialog returns.
        if (RpcParam == null)
        {
            // 弹出测试登陆页面
            LoginWindow.Instance().ShowDialog(rpcParam => { RpcParam = rpcParam; });
            StartType = 2; // 测试登录进来的
        }

        // Everything below relies on RpcParam being non-null, from the arguments or the login
        // dialog.
        _currentEnvironment = GetCurrentEnvironment(RpcParam!);
        LoadAppConfig(_currentEnvironment);
        IDataController.GetInstance().SetDebugModel(_currentEnvironment != Environment.Production);

        Log.Debug(
            $"当前环境为:{_currentEnvironment}，会前模块传递的参数:{RpcParam.ToJson(Formatting.None)}");

        Task.Run(() => InitSentry(_currentEnvironment)).LogExceptions(); //谨慎调整位置 Task依赖Log Sentry依赖Log

        Log.Warn($"Startup application, Was the application crashed during last run:{CrashedLastRun}");

        Log.Debug("OnAppStartup: " + string.Join(" ", e.Args));

        DispatcherUnhandledException += App_DispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

        // A "lang" key in the config file overrides the language sent by the launcher.
        RpcParam.lang = ConfigFileUtil.GetValueByKey("lang") ?? RpcParam.lang;

        // ConnectRtc later reads the parameters back from GlobalMeetingInfo rather than from this
        // property.
        GlobalMeetingInfo.CacheMeetingInfo(RpcParam);
        
        // Subscribed before InitXrtc so that entering the room always triggers ConnectWs.
        XRTCCallbackEvents.OnEnterRoom += XRTCCallbackEvents_OnEnterRoom;

        var mainIns = lansaTor.MainWindow.Instance();
        // Called with false here and with true inside the dispatcher block below, so XRTC is
        // initialized twice along both paths.
        mainIns.InitXrtc(RpcParam, false);
        mainIns.Show();

        // 初始化回音消除
        AudioControl.LoadCachedAudioProcessingConfig();

        // OnStartup already runs on the UI thread, so Invoke runs this block synchronously before
        // OnStartup returns.
        Dispatcher.Invoke((() =>
        {
            // In the waiting room, both WebSockets connect immediately with the waiting-room flag.
            // The XRTC join with true waits for EnterRoomAct.
            if (RpcParam.joinWaitingRoom)
            {
                mainIns.LoadWaitingRoom();
                ConnectWs(true);

                mainIns.EnterRoomAct += () =>
                {
                    Log.Debug("从等候室入会");
                    mainIns.LoadLoading();
                    mainIns.InitXrtc(RpcParam, true);
                    mainIns.IsConfirmAgain = true;// 确认重新加入
                };
            }
            else
            {
                // 记录开始执行初始代码的时间
                ObjCache<string, long>.SetCache("total_start" ,DateTime.Now.Ticks/10000);
                mainIns.LoadLoading();
                mainIns.InitXrtc(RpcParam, true);
            }
        }));
    }

    /// <summary>
    /// Uses the DSN from the launcher's extension.win when present, otherwise the built-in one. The
    /// same DSN feeds the SDK and the log4net appender.
    /// </summary>
    private void InitSentry(Environment env)
    {
        string? dsn=null;
        if (RpcParam.extension is { win: not null })
        {
            dsn = RpcParam.extension.win.dsn;
        }

        dsn ??= "https://public-key-placeholder@sentry.example/6";
        SentrySdk.Init(options =>
        {
            options.Dsn = dsn;
            // SDK debug output is on in every environment except Production.
            options.Debug = env != Environment.Production ;
            options.SampleRate = 1;
            options.AttachStacktrace = true;
            options.ReportAssembliesMode = ReportAssembliesMode.Version;
            options.IsEnvironmentUser = true;
            options.AutoSessionTracking = true;
            options.IsGlobalModeEnabled = true;
            options.TracesSampleRate = 1.0;
            options.CaptureFailedRequests = true;
            options.Environment = env.ToString();
            options.SendDefaultPii = true;
            options.DiagnosticLevel = SentryLevel.Info;

            options.CacheDirectoryPath = Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "lansaTor/logs/cache/");

            options.DetectStartupTime = StartupTimeDetectionMode.Best;
            options.MaxAttachmentSize = 100 * 1024 * 1024; //100MB
            options.MaxQueueItems = 100;
            options.MaxCacheItems = 1000;
            options.UseAsyncFileIO = true;
            options.SendClientReports = true;

            //崩溃检测方式：先写入一个固定的值，才用sentry退出事件来判断此值，如果为初始化值，则表示非正常退出，崩溃了
            options.CrashedLastRun = () =>
            {
                try
                {
                    var normalQuitValue =
                        RegistryHelper.ReadValue<int>(@"crashed_last_run\", "exit_normally", -1);
                    Log.Info($"last run exited normally：{normalQuitValue == 1}");
                    CrashedLastRun = normalQuitValue == 0;
                    return CrashedLastRun;
                }
                catch
                {
                    return true; //出现异常时，大概率在捕获异常时也会崩溃
                }
                finally
                {
                    RegistryHelper.WriteValue<int>(@"crashed_last_run\", "exit_normally", 0); //重置崩溃检测的值
                }
            };

            // Only the event's Message text is masked; exception data and other event fields pass
            // through unchanged.
            options.SetBeforeSend((sentryEvent, hint) =>
            {
                var message = sentryEvent.Message;
                if (message != null)
                {
                    message.Message = MaskAllPhoneNumbers(message.Message);
                }

                return sentryEvent;
            });
        });

        SentrySdk.ConfigureScope(scope =>
        {
            // The username is only the last character of the name, through the range ^1.., e.g.
            // "Alex" becomes "x".
            scope.User = new SentryUser
            {
                Id = RpcParam.accountId,
                Username = RpcParam.name[^1..]
            };
            scope.SetTag("meeting", RpcParam.meetingId);
            scope.SetTag("pmi", RpcParam.pmi);
        });

        // Adds an appender to the log4net root that forwards Warn and above to Sentry. This runs
        // on the background task after LoadAppConfig has already configured log4net.
        BasicConfigurator.Configure(new SentryAppender
        {
            Dsn = dsn,
            SendIdentity = true,
            Threshold = Level.Warn,
            Environment = env.ToString(),
            Name = "SentryAppender",
            MinimumEventLevel = Level.Warn
        });
    }

    private static string MaskAllPhoneNumbers(string input)
    {
        return PhoneNumberRegex.Replace(input, "$1****$2");
    }

    /// <summary>
    /// Gives the process the application user model id, so its windows group with the launcher's
    /// entry on the taskbar. The taskbar manager makes the shell call.
    /// </summary>
    private static void SetProcessParentAppId(string appId)
    {
        TaskbarManager.Instance.ApplicationId = appId;
    }

    /// <summary>
    /// Any other process with the same name and the same main module file path counts as a
    /// duplicate, and Exit ends this process.
    /// </summary>
    private void CheckMultiRun()
    {
        var currentMainModule = System.Diagnostics.Process.GetCurrentProcess().MainModule;
        var currentId = System.Environment.ProcessId;
        foreach (var process in System.Diagnostics.Process.GetProcessesByName(System
                     .Diagnostics.Process.GetCurrentProcess().ProcessName))
        {
            if (process.Id != currentId && currentMainModule?.FileName == process.MainModule?.FileName)
            {
                Log.Warn($"应用程序不能重复打开{currentId},{process.Id}");
                Exit();
            }
        }
    }

    /// <summary>
    /// Production loads the release config embedded in the assembly; Test and Develop share the
    /// debug config.
    /// </summary>
    private void LoadAppConfig(Environment currentEnvironment)
    {
        var executingAssembly = Assembly.GetExecutingAssembly();
        string resourceName;
        if (currentEnvironment == Environment.Production)
        {
            resourceName = "lansaTor.Resources.config.App.release.config";
        }
        else
        {
            resourceName = "lansaTor.Resources.config.App.debug.config";
        }

        using var stream = executingAssembly.GetManifestResourceStream(resourceName);
        XmlConfigurator.Configure(stream);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // XRTC is uninitialized before the base handler so the native engine shuts down while the
        // application object still exists.
        Log.Info($"OnAppExit: {e.ApplicationExitCode}");
        XRTCApi.uninitialize();
        base.OnExit(e);
    }

    private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        var exception = e.Exception;
        SentrySdk.CaptureException(exception);
        var message = $"{exception.Message}({exception.Source})\n{exception.StackTrace}";
        Log.Error($"UI线程出现异常：{message}");
        // Marking the exception handled keeps the UI thread alive instead of ending the
        // application.
        e.Handled = true;
        if (_currentEnvironment != Environment.Production)
        {
            MessageBox.Show(exception.ToString());
        }
    }

    /// <summary>
    /// An AppDomain unhandled exception cannot be marked handled here, so this only reports and
    /// logs it.
    /// </summary>
    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        if (e.ExceptionObject is Exception exception)
        {
            SentrySdk.CaptureException(exception);
            var message = $"{exception.Message}({exception.Source})\n{exception.StackTrace}";
            Log.Error($"非UI线程出现异常：{message}");
            if (_currentEnvironment != Environment.Production)
            {
                MessageBox.Show(exception.ToString());
            }
        }
    }

    private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
        var exception = e.Exception;
        SentrySdk.CaptureException(exception);
        var message = $"{exception.Message}({exception.Source})\n{exception.StackTrace}";
        Log.Error($"Task出现异常：{message}", exception);
        // Marking it observed stops the unobserved exception from being escalated by the task
        // scheduler.
        e.SetObserved();
    }

    /// <summary>
    /// Only args[0] is read; it must be Base64 of UTF-8 JSON, and invalid Base64 makes Convert
    /// throw a FormatException. Extra arguments are ignored, and no arguments returns null so that
    /// OnStartup shows the login dialog.
    /// </summary>
    private RpcParam? ParseRpcParam(string[] args)
    {
        if (args.Length == 0)
        {
            return null;
        }

        var byteReceived = Convert.FromBase64String(args[0]);
        var stringReceived = Encoding.UTF8.GetString(byteReceived);
        Log.Info($"Received parameters: {stringReceived}");

        return stringReceived.ToEntity<RpcParam>();
    }

    /// <summary>
    /// With preload true the normal-exit marker is not written, so the next run's crash check still
    /// finds 0. Logs are flushed and statistics stopped before the window closes so buffered data
    /// is not lost. The process is killed if it has not ended after one second.
    /// </summary>
    public void Exit(bool preload = false)
    {
        if (!preload)
        {
            RegistryHelper.WriteValue<int>(@"crashed_last_run\", "exit_normally", 1);
        }

        Log.Info("Process kill at InternalEvents_OnMainWindowClose");
        LogManager.Flush(millisecondsTimeout: 1000); //强制刷新内存中的日志
        Statistic.Statistic.Stop(); //避免退出程序就立刻停止统计类，可能导致缓存中的数据没有上报
        System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();
        if (!System.Diagnostics.Process.GetCurrentProcess().WaitForExit(1000))
        {
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        System.Environment.Exit(0);
    }
    
    /// <summary>
    /// XRTC回调 - 进入房间
    /// </summary>
    /// <param name="result"></param>
    private void XRTCCallbackEvents_OnEnterRoom(int result)
    {
        ConnectWs();
    }

    /// <summary>
    /// 连接Websocket
    /// </summary>
    /// <param name="joinWaitingRoom"></param>
    private void ConnectWs(bool joinWaitingRoom = false)
    {
        if (StartType != 2)// 2-独立模式 没有rtc信息连接给客户端发送通知消息需要
        {
            // 此方法的目的是与 Electron 客户端建立 WebSocket 连接。
            Task.Run(ConnectElectronAppServer).LogExceptions();
        }

        // 此方法的目的是与 Rtc服务器 建立 WebSocket 连接。
        Task.Run(() => { ConnectRtc(joinWaitingRoom); }).LogExceptions();
    }
    
    /// <summary>
    /// 建立与 Electron App WebSocket Server的连接
    /// </summary>
    private async void ConnectElectronAppServer()
    {
        try
        {
            await ElectronAppMessageController.ConnectAsync();
        }
        catch (Exception e)
        {
            Log.Error("Abnormal connection to Electron WebSocket Server，error:" + e.Message, e);
        }
    }
    
    /// <summary>
    /// 建立与 RTC-Server的连接
    /// </summary>
    /// <param name="joinWaitingRoom"></param>
    private async void ConnectRtc(bool joinWaitingRoom = false)
    {
        // The flag is set on the RtcUrlParam type after loading the instance, and then the
        // instance is handed to the controller before connecting.
        var rtcUrlParam = RtcUrlParam.loadRtcUrlParam(GlobalMeetingInfo.RpcParam);
        RtcUrlParam.joinWaitingRoom = joinWaitingRoom;
        try
        {
            RtcMessageController.RtcUrlParam = rtcUrlParam;
            await RtcMessageController.ConnectAsync();
        }
        catch (Exception e)
        {
            Log.Error("Abnormal connection to RTC，error:" + e.Message, e);
        }
    }
    
    /// <summary>
    /// 获取当前环境
    /// </summary>
    /// <returns></returns>
    private static Environment GetCurrentEnvironment(RpcParam rpcParam) 
    {
        // 根据绝对路径映射关系判断 出包环境
        if (rpcParam.url.Contains("lmeeting.example"))
            return Environment.Production;
        if (rpcParam.url.Contains("lmeeting-test-integ-env.example"))
            return Environment.Test;
        return Environment.Develop;
    }
}
