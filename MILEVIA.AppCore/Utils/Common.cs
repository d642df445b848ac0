using Newtonsoft.Json;
using System;
using System.Text;

namespace MILEVIA.AppCore.Utils
{
    public static class Common
    {
        public static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// The bytes as text in Encoding.Default, as the rest of the code reads station data.
        /// </summary>
        public static string BytesToString(byte[] bytes)
        {
            return Encoding.Default.GetString(bytes);
        }

        /// <summary>
        /// Takes every subscriber off each handler given.
        /// </summary>
        public static void CleanUpEventSubscribers<T>(EventHandler<T>[] handlers)
        {
            for (int i = 0; i < handlers.Length; i++)
            {
                if (handlers[i] == null) continue;
                foreach (Delegate d in handlers[i].GetInvocationList())
                {
                    handlers[i] -= (EventHandler<T>)d;
                }
            }
        }

        /// <summary>
        /// Milliseconds since the Unix epoch, UTC.
        /// </summary>
        public static long GetTimestamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
