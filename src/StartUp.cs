/*
 * Hosts the WPF App inside the Visual Basic application framework: Main hands the arguments to
 * MeetingStartUp, whose startup hook runs App until it closes.
 */
using System;
using System.Runtime;
using System.Windows;
using Microsoft.VisualBasic.ApplicationServices;
using Sentry.Log4Net;
using Application = System.Windows.Application;
using Environment = System.Environment;
using StartupEventArgs = Microsoft.VisualBasic.ApplicationServices.StartupEventArgs;

namespace lansaTor;

public class StartUp
{
    /// <summary>
    /// WPF windows need a single-threaded apartment thread.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        new MeetingStartUp().Run(args);
    }
}

internal class MeetingStartUp : WindowsFormsApplicationBase
{
    protected override bool OnStartup(StartupEventArgs eventArgs)
    {
        App app = new App();
        app.Run();
        // Returning false tells the base Run not to continue startup once the WPF app has exited.
        return false;
    }
}
