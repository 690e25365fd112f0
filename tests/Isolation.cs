using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace lansaTor.Tests;

internal static class Isolation
{
    /// <summary>
    /// The program keeps its local database and config file under the user's application data; the
    /// tests point that at a folder of their own before anything reads it.
    /// </summary>
    [ModuleInitializer]
    internal static void UseOwnApplicationData()
    {
        var home = Path.Combine(Path.GetTempPath(), "lansaTor-tests-" + Environment.ProcessId);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        Directory.CreateDirectory(Path.Combine(home, "lansaTor"));
    }
}
