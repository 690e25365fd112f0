/*
 * Measures round-trip times from paired ping and pong timestamps and averages the oldest recorded
 * samples. RecordTimestampPing must be called before RecordTimestampPong. RecordTimestampPong
 * subtracts the two Unix-millisecond timestamps and appends the difference to a shared static
 * queue. GetNetWorkQualityLevel then reads up to 12 of those samples, depending on the requested
 * level.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace lansaTor.Common.Utils;

public static class NetworkQualityUtil
{
    private static readonly Queue<long> _timestampSpaceQueue = new(12);

    public enum NetworkQualityLevel
    {
        L0,
        L3,
        L6,
        L12
    }

    public static void RecordTimestampPing()
    {
        TimestampPing = DateTimeOffset.Now.ToUnixTimeMilliseconds();
    }

    public static void RecordTimestampPong()
    {
        TimestampPong = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        // The check runs before enqueueing, so the queue settles at 13 entries. At 13 it removes
        // one and then adds one.
        if (_timestampSpaceQueue.Count > 12)
        {
            _timestampSpaceQueue.Dequeue();
        }

        _timestampSpaceQueue.Enqueue(TimestampPong - TimestampPing);
    }


    public static long TimestampPing { get; set; }

    public static long TimestampPong { get; set; }


    public static double GetNetWorkQualityLevel(NetworkQualityLevel level)
    {
        double publicRateTime = 0;
        switch (level)
        {
            case NetworkQualityLevel.L0:
                if (_timestampSpaceQueue.Count > 0)
                {
                    // L0 returns the single oldest sample, not an average.
                    publicRateTime = _timestampSpaceQueue.Peek();
                }

                break;
            case NetworkQualityLevel.L3:
            {
                if (_timestampSpaceQueue.Count > 3)
                {
                    // ToArray lists a queue from head to tail, so this averages the three oldest
                    // samples. For example, 40, 50 and 60 ms give 50. It needs more than three
                    // samples; otherwise the result stays 0.
                    publicRateTime = _timestampSpaceQueue.ToArray().Take(3).Sum() / 3.0;
                }

                break;
            }
            case NetworkQualityLevel.L6:
            {
                if (_timestampSpaceQueue.Count > 6)
                {
                    publicRateTime = _timestampSpaceQueue.ToArray().Take(6).Sum() / 6.0;
                }

                break;
            }
            case NetworkQualityLevel.L12:
            {
                // Needs 13 samples, the most the queue can hold, before it averages the first 12.
                if (_timestampSpaceQueue.Count > 12)
                {
                    publicRateTime = _timestampSpaceQueue.ToArray().Take(12).Sum() / 12.0;
                }

                break;
            }
            default:
                throw new ArgumentOutOfRangeException(nameof(level), level, null);
        }

        // Rounded to two decimals. A result of 0 can mean there were too few samples.
        return Math.Round(publicRateTime, 2);
    }
}
