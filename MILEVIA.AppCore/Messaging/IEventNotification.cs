/*
 * Contract for a notification with id, kind, message, code and source, all strings.
 */
namespace MILEVIA.AppCore.Messaging
{
    public interface IEventNotification
    {
        string UUID { get; set; }

        string Kind { get; set; }

        string Message { get; set; }

        string Code { get; set; }

        string Source { get; set; }
    }
}
