/*
 * Periodically logs the link speed of each active network interface. Statistic.Start stops the
 * tasks in its list, adds a NetworkTask with a ten-second period and runs every task in the list.
 * Each task owns a System.Threading.Timer that calls Execute on a thread-pool thread. Execute
 * builds a map from interface name to speed and hands it to the callback, which here writes it as
 * one JSON log line.
 */
using System;
using System.Collections.Generic;
using log4net;
using System.Threading;
using Newtonsoft.Json;
using lansaTor.Common.Utils;

namespace lansaTor.Statistic
{
    public class NetworkTask : StatisticTask<Dictionary<string, string>>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NetworkTask));


        public NetworkTask(int period, Action<Dictionary<string, string>> callback) : base(period, callback) { }

        /// <summary>
        /// Formats a bits-per-second speed using decimal units and integer division, so fractions
        /// are dropped: 999 gives "999 bps", and 1,500,000 gives "1 Mbps".
        /// </summary>
        static string GetSpeedText(long speed)
        {
            const long Kb = 1000;
            const long Mb = 1000 * 1000;
            const long Gb = (long)1000 * 1000 * 1000;

            if (speed < Kb)
            {
                return $"{speed} bps";
            }
            else if (speed < Mb)
            {
                return $"{speed / Kb} Kbps";
            }
            else if (speed < Gb)
            {
                return $"{speed / Mb} Mbps";
            }

            return $"{speed / Gb} Gbps";
        }

        protected override void Execute(Action<Dictionary<string, string>> callback)
        {
            var dictionary = new Dictionary<string, string>();
            foreach (var item in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback && item.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Tunnel && item.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Unknown && item.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                {
                    var speed = GetSpeedText(item.Speed);
                    Log.Info(item.ToJson(Formatting.None));
                    // TryAdd keeps the first entry if two interfaces report the same name.
                    dictionary.TryAdd(item.Name, speed);
                }
            }

            // The callback runs even when no interface qualifies, with an empty map.
            callback(dictionary);
        }
    }

    public static class Statistic
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(NetworkTask));

        private static readonly List<IStatisticTask> Tasks = new List<IStatisticTask>();

        private static readonly Action<Dictionary<string, string>> NetworkCallback = dictionary =>
        {
            Log.Info(dictionary.ToJson(Formatting.None));
        };
        public static void Start()
        {
            Stop();

            Tasks.Add(new NetworkTask(10 * 1000, NetworkCallback));

            foreach (var task in Tasks)
            {
                task.Run();
            }
        }

        public static void Stop()
        {
            foreach (var task in Tasks)
            {
                task.Stop();
            }
        }
    }

    public abstract class StatisticTask<T> : IStatisticTask, IDisposable
    {
        private readonly int _period;

        private readonly Action<T> _callback;

        private Timer _timer;

        protected StatisticTask(int period, Action<T> callback)
        {
            _period = period;
            _callback = callback;
        }

        protected abstract void Execute(Action<T> callback);

        public void Run()
        {
            if (_timer == null)
            {
                // The timer is created only while none exists. Its first tick comes after one full
                // period, not immediately, and ticks run on thread-pool threads, so callbacks must
                // not touch UI objects directly.
                _timer = new Timer((s) =>
                {
                    Execute(_callback);
                }, null, TimeSpan.FromMilliseconds(_period), TimeSpan.FromMilliseconds(_period));
            }
        }

        public void Stop()
        {
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Stop and Dispose both end here, and only the path with flag true releases the timer.
        /// </summary>
        protected virtual void Dispose(bool flag)
        {
            if (flag)
            {
                _timer?.DisposeAsync();
            }
        }
    }
}
