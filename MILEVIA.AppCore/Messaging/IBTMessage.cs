/*
 * Bluetooth message made of a type string and its data string.
 */
namespace MILEVIA.AppCore.Messaging
{
    public interface IBTMessage
    {
        string Type { get; set; }

        string Data { get; set; }
    }
}
