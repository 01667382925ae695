/*
 * Collects messages tagged with an order number and output name, as items, text with optional
 * status, or exceptions.
 */
namespace OMInterfaces
{
    public interface IMessageLog
    {
        string OrderNumber { get; set; }

        string OutputName { get; set; }

        void AddMessage(MessageItem messageItem);

        void AddMessage(string message, MessageStatus isError);
        void AddMessage(string message);

        void AddMessage(string message, Exception exception);
    }
}
