using MILEVIA.AppCore;
using MILEVIA.AppCore.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MILEVIA.Tests
{
    /// <summary>
    /// The web page's side of an AppClient, joined as HybridWebViewPageCS joins it: messages go in
    /// as JSON text, and what the page would get is kept in order of arrival.
    /// </summary>
    internal sealed class Page : IDisposable
    {
        private readonly List<IInvokationMessage> received = new List<IInvokationMessage>();

        public AppClient Client { get; }

        public Page(bool handheld = false, params string[] saved)
        {
            Client = new AppClient(new List<string>(saved), true, handheld);
            Client.EventListener += (sender, e) => { lock (received) received.Add(e.Message); };
        }

        public Task<bool> Send(string type, string guid = null, string payload = null)
        {
            return Client.ProcessMessage(JsonConvert.SerializeObject(new { type, payload, guid }));
        }

        /// <summary>
        /// How many messages the page has had so far, to wait for later ones only.
        /// </summary>
        public int Mark()
        {
            lock (received) return received.Count;
        }

        /// <summary>
        /// The types of the messages from position <paramref name="from"/> on, in order.
        /// </summary>
        public List<string> Types(int from = 0)
        {
            lock (received) return received.Skip(from).Select(m => m.Type).ToList();
        }

        /// <summary>
        /// The payload of the first message from position <paramref name="from"/> on with this type,
        /// this guid when one is given, and a payload that passes the check; null when none comes in
        /// time.
        /// </summary>
        public async Task<JToken> WaitFor(string type, string guid = null, Func<JToken, bool> check = null, int from = 0, int seconds = 20)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; await Task.Delay(20))
            {
                List<IInvokationMessage> messages;
                lock (received) messages = received.Skip(from).ToList();
                var found = messages.Select(m => new { m.Type, m.Guid, Payload = JToken.Parse(m.Payload ?? "null") })
                    .FirstOrDefault(m => m.Type == type && (guid == null || m.Guid == guid) && (check == null || check(m.Payload)));
                if (found != null) return found.Payload;
            }
            return null;
        }

        public void Dispose()
        {
            Client.DisconnectBluetoothAll();
        }
    }
}
