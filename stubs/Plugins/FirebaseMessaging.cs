// Stand-in for Firebase Cloud Messaging for Unity (Firebase.Messaging): push events that the host's
// part raises with RaiseTokenReceived / RaiseMessageReceived.
using System;
using System.Collections.Generic;

namespace Firebase.Messaging
{
    public sealed class FirebaseNotification
    {
        public string Title { get; private set; }
        public string Body { get; private set; }

        public FirebaseNotification(string title, string body)
        {
            Title = title;
            Body = body;
        }
    }

    public sealed class FirebaseMessage
    {
        public IDictionary<string, string> Data { get; private set; }
        public FirebaseNotification Notification { get; private set; }
        public bool NotificationOpened { get; private set; }

        /// <summary>
        /// The real FirebaseMessage carries more, such as From and MessageId; this stub holds only
        /// the data map, the notification and the opened flag, all set by the host's part through
        /// this constructor.
        /// </summary>
        public FirebaseMessage(IDictionary<string, string> data, FirebaseNotification notification, bool notificationOpened = false)
        {
            Data = data;
            Notification = notification;
            NotificationOpened = notificationOpened;
        }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; private set; }

        public TokenReceivedEventArgs(string token)
        {
            Token = token;
        }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; private set; }

        public MessageReceivedEventArgs(FirebaseMessage message)
        {
            Message = message;
        }
    }

    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>Host's part: the device was given a registration token.</summary>
        public static void RaiseTokenReceived(string token)
        {
            var handler = TokenReceived;
            if (handler != null) handler(null, new TokenReceivedEventArgs(token));
        }

        /// <summary>Host's part: a push message arrived.</summary>
        public static void RaiseMessageReceived(FirebaseMessage message)
        {
            var handler = MessageReceived;
            if (handler != null) handler(null, new MessageReceivedEventArgs(message));
        }
    }
}
