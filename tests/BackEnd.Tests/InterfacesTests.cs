/*
 * Checks the message helpers and both FileHelper copies, using a small in-memory IMessageLog that
 * records each message with its status.
 */
using OMInterfaces;

namespace BackEnd.Tests;

public class InterfacesTests
{
    /// <summary>
    /// Each overload records a (text, status) pair. The exception overload records Error and keeps
    /// nothing of the exception.
    /// </summary>
    private class MessageLog : IMessageLog
    {
        public readonly List<(string, MessageStatus)> Messages = [];
        public string OrderNumber { get; set; } = "";
        public string OutputName { get; set; } = "";
        public void AddMessage(MessageItem messageItem) => Messages.Add((messageItem.Message, messageItem.Status));
        public void AddMessage(string message, MessageStatus isError) => Messages.Add((message, isError));
        public void AddMessage(string message) => Messages.Add((message, MessageStatus.Ok));
        public void AddMessage(string message, Exception exception) => Messages.Add((message, MessageStatus.Error));
    }

    [Fact]
    public void MessageHelpersLogTheStatusTheyAreGiven()
    {
        var log = new MessageLog();

        MessageItemHelper.AddMessages(log, "one", MessageStatus.Error);
        // This helper takes a collection of logs; given one log, it must add the message once with
        // the same status.
        MessageItemHelper.AddMessages([log], "two", MessageStatus.Error);

        Assert.Equal([("one", MessageStatus.Error), ("two", MessageStatus.Error)], log.Messages);
    }

    [Fact]
    public void RelativePathsKeepSpacesUnescaped()
    {
        // The two FileHelper copies in different namespaces must give the same relative path, with
        // the spaces left as spaces.
        Assert.Equal(@"My Order\a b.jpg", OMPrintInterfaces.FileHelper.GetRelativePath(@"C:\Hot\My Order\a b.jpg", @"C:\Hot"));
        Assert.Equal(@"My Order\a b.jpg", OMInterfaces.FileHelper.GetRelativePath(@"C:\Hot\My Order\a b.jpg", @"C:\Hot"));
    }
}
