// Stand-in for Firebase and Firebase Messaging (the push service): dependencies are available, a token
// handler gets a token when added, topics are recorded, and the host delivers the messages.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase
{
	public enum DependencyStatus
	{
		Available,
		UnavailableOther
	}

	public static class FirebaseApp
	{
		public static Task<DependencyStatus> FixDependenciesAsync()
		{
			return Task.FromResult(DependencyStatus.Available);
		}

		public static DependencyStatus CheckDependencies()
		{
			return DependencyStatus.Available;
		}
	}
}

namespace Firebase.Messaging
{
	public class FirebaseNotification
	{
		public string Title, Body;
	}

	public class FirebaseMessage
	{
		public FirebaseNotification Notification;
		public string From = string.Empty;
		public IDictionary<string, string> Data = new Dictionary<string, string>();
	}

	public class MessageReceivedEventArgs : EventArgs
	{
		public FirebaseMessage Message;
	}

	public class TokenReceivedEventArgs : EventArgs
	{
		public string Token;
	}

	public static class FirebaseMessaging
	{
		public static List<string> topics = new List<string>();
		static EventHandler<MessageReceivedEventArgs> messageHandlers;

		internal static void reset()
		{
			topics.Clear();
			messageHandlers = null;
		}

		public static event EventHandler<MessageReceivedEventArgs> MessageReceived
		{
			add { messageHandlers += value; }
			remove { messageHandlers -= value; }
		}

		public static event EventHandler<TokenReceivedEventArgs> TokenReceived
		{
			add
			{
				value(null, new TokenReceivedEventArgs { Token = Guid.NewGuid().ToString() });
			}
			remove { }
		}

		public static void Subscribe(string topic)
		{
			lock (topics)
			{
				topics.Add(topic);
			}
		}

		// The host's side: a message from the push service arrives.
		public static void deliver(FirebaseMessage message)
		{
			messageHandlers?.Invoke(null, new MessageReceivedEventArgs { Message = message });
		}
	}
}
