using System.Reflection;
using lansaTor.Controllers;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace lansaTor.Tests;

/// <summary>
/// Reaches the program's internal controllers (the sockets' static classes are internal).
/// </summary>
internal static class Internals
{
    public static readonly Assembly Assembly = typeof(RtcUrlParam).Assembly;

    public static object Call(string type, string method, params object[] args) =>
        Assembly.GetType(type)!.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!
            .Invoke(null, args);

    public static object Get(string type, string property) =>
        Assembly.GetType(type)!.GetProperty(property, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!
            .GetValue(null);

    public static void Set(string type, string property, object value) =>
        Assembly.GetType(type)!.GetProperty(property, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!
            .SetValue(null, value);
}
