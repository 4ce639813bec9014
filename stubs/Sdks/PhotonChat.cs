// Stands in for Photon Chat (ExitGames.Client.Photon.Chat.ChatClient): an in-process chat. Channels and their
// history live in a static in-memory hub; a published message goes at once to every connected client
// subscribed to the channel, the sender included.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.Chat
{
    public class ChatClient
    {
        static readonly List<ChatClient> connected = new List<ChatClient>();
        static readonly Dictionary<string, List<KeyValuePair<string, string>>> history = new Dictionary<string, List<KeyValuePair<string, string>>>();

        readonly HashSet<string> channels = new HashSet<string>();

        public Action<string, string, string> OnMessage; // channel, sender, message
        public string UserId { get; private set; }
        public bool CanChat { get { return connected.Contains(this); } }

        static List<KeyValuePair<string, string>> History(string channel)
        {
            List<KeyValuePair<string, string>> h;
            if (!history.TryGetValue(channel, out h)) history[channel] = h = new List<KeyValuePair<string, string>>();
            return h;
        }

        public bool Connect(string userId)
        {
            UserId = userId;
            if (!CanChat) connected.Add(this);
            return true;
        }

        public void Disconnect()
        {
            connected.Remove(this);
            channels.Clear();
        }

        /// <summary>
        /// Empty here, and messages reach subscribers synchronously inside PublishMessage and
        /// Subscribe; in Photon Chat, Service must be called regularly and is where incoming
        /// messages and state changes are passed to the listener.
        /// </summary>
        public void Service() { }

        // messagesFromHistory: how many of each channel's last messages are replayed (-1: all).
        public bool Subscribe(string[] channels, int messagesFromHistory)
        {
            if (!CanChat) return false;
            foreach (string channel in channels)
            {
                if (!this.channels.Add(channel)) continue;
                var h = History(channel);
                for (int i = messagesFromHistory < 0 ? 0 : Math.Max(0, h.Count - messagesFromHistory); i < h.Count; i++)
                    if (OnMessage != null) OnMessage(channel, h[i].Key, h[i].Value);
            }
            return true;
        }

        public bool Unsubscribe(string[] channels)
        {
            if (!CanChat) return false;
            foreach (string channel in channels) this.channels.Remove(channel);
            return true;
        }

        public bool PublishMessage(string channel, string message)
        {
            if (!CanChat) return false;
            History(channel).Add(new KeyValuePair<string, string>(UserId, message));
            foreach (var client in connected.ToArray())
                if (client.channels.Contains(channel) && client.OnMessage != null) client.OnMessage(channel, UserId, message);
            return true;
        }
    }
}
