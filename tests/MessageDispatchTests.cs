using System;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using Xunit;

namespace lansaTor.Tests;

public class MessageDispatchTests
{
    [Fact]
    public void WaitingRoomNoticeRaisesItsEventWithTypedArguments()
    {
        WaitJoinEventArgs received = null;
        EventHandler<WaitJoinEventArgs> handler = (_, e) => received = e;
        MessageEvents.OnNtyAttendeeJoinWaitingRoomEvent += handler;
        try
        {
            MessageEvents.RaiseOnNotifyInfo(
                "{\"command\":\"NOTIFY_WAIT_ROOM_ATTENDEE_JOIN\",\"data\":{\"accountId\":\"42\",\"realName\":\"李四\",\"role\":8}}");
        }
        finally
        {
            MessageEvents.OnNtyAttendeeJoinWaitingRoomEvent -= handler;
        }

        Assert.NotNull(received);
        Assert.Equal("42", received.accountId);
        Assert.Equal("李四", received.realName);
    }

    [Fact]
    public void HandledCommandRunsItsHandlerThenRaisesItsEvent()
    {
        NetworkQualityUtil.TimestampPong = 0;
        MessageEventArgs received = null;
        EventHandler<MessageEventArgs> handler = (_, e) => received = e;
        MessageEvents.OnHasTransDurationEvent += handler;
        try
        {
            MessageEvents.RaiseOnNotifyInfo("{\"command\":\"PONG\"}");
            MessageEvents.RaiseOnNotifyInfo(
                "{\"command\":\"HAS_TRANS_DURATION\",\"data\":{\"from\":1,\"hasTransDuration\":true}}");
        }
        finally
        {
            MessageEvents.OnHasTransDurationEvent -= handler;
        }

        Assert.NotEqual(0, NetworkQualityUtil.TimestampPong);
        Assert.Equal("HAS_TRANS_DURATION", received.command);
        Assert.Equal(1, (int)received.data["from"]);
        Assert.True((bool)received.data["hasTransDuration"]);
    }

    [Theory]
    [InlineData("not json")]
    [InlineData("{\"data\":{}}")]
    [InlineData("{\"command\":\"NO_SUCH_COMMAND\",\"data\":{}}")]
    [InlineData("{\"command\":\"NOTIFY_WAIT_ROOM_ATTENDEE_JOIN\",\"data\":[1,2]}")]
    public void UnknownOrMalformedFramesAreDroppedWithoutThrowing(string frame)
    {
        var raised = false;
        EventHandler<WaitJoinEventArgs> handler = (_, _) => raised = true;
        MessageEvents.OnNtyAttendeeJoinWaitingRoomEvent += handler;
        try
        {
            MessageEvents.RaiseOnNotifyInfo(frame);
        }
        finally
        {
            MessageEvents.OnNtyAttendeeJoinWaitingRoomEvent -= handler;
        }

        Assert.False(raised);
    }
}
