// Stand-in for Sentry.Log4Net's SentryAppender (not served by any registry here): a log4net appender
// that sends each event at or above MinimumEventLevel to Sentry through the Sentry package.
using log4net.Appender;
using log4net.Core;

namespace Sentry.Log4Net;

public class SentryAppender : AppenderSkeleton
{
    public string Dsn { get; set; }

    public bool SendIdentity { get; set; }

    public string Environment { get; set; }

    public Level MinimumEventLevel { get; set; } = Level.Error;

    protected override void Append(LoggingEvent loggingEvent)
    {
        if (loggingEvent.Level < MinimumEventLevel)
        {
            return;
        }

        if (!SentrySdk.IsEnabled && !string.IsNullOrEmpty(Dsn))
        {
            SentrySdk.Init(options =>
            {
                options.Dsn = Dsn;
                options.Environment = Environment;
            });
        }

        var sentryEvent = new SentryEvent(loggingEvent.ExceptionObject)
        {
            Message = loggingEvent.RenderedMessage,
            Level = ToSentryLevel(loggingEvent.Level),
            Logger = loggingEvent.LoggerName,
        };
        if (!string.IsNullOrEmpty(Environment))
        {
            sentryEvent.Environment = Environment;
        }

        if (SendIdentity && !string.IsNullOrEmpty(loggingEvent.Identity))
        {
            sentryEvent.User = new SentryUser { Id = loggingEvent.Identity };
        }

        SentrySdk.CaptureEvent(sentryEvent);
    }

    private static SentryLevel ToSentryLevel(Level level)
    {
        if (level >= Level.Fatal) return SentryLevel.Fatal;
        if (level >= Level.Error) return SentryLevel.Error;
        if (level >= Level.Warn) return SentryLevel.Warning;
        if (level >= Level.Info) return SentryLevel.Info;
        return SentryLevel.Debug;
    }
}
