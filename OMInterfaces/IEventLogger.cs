/*
 * Declares a single asynchronous operation that posts an event message.
 */
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;

namespace OMInterfaces
{
    public interface IEventLogger
    {
        Task PostEventAsync(string message);
    }
}
