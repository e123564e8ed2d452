using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace CyroNor.Snipe
{
	/// <summary>
	/// Connection to the Snipe server over TCP or a web socket. Every message is one ExpandoObject
	/// as JSON: a request is {"type": cmd} plus the members of its args, and the server answers
	/// each request with one message whose "type" is the request's cmd, with "errorCode" ("ok" or
	/// the error) and the answer's data. Over TCP a message is one line, over a web socket one text
	/// message.
	/// A background thread connects and reads; what it gets is queued, and the events are raised on
	/// the main thread by a pump object once a frame.
	/// </summary>
	public class SnipeClient
	{
		/// <summary>
		/// Milliseconds the pump waits for owed answers (the connection result, replies to requests)
		/// before the frame goes on without them. Frames may run faster than the wall clock; the
		/// wait keeps an answer in the frame after its request.
		/// </summary>
		private const int ANSWER_TIMEOUT = 5000;

		public event DataCallback ConnectionSucceeded;
		public event DataCallback ConnectionFailed;
		public event DataCallback ConnectionLost;
		public event DataCallback DataReceived;

		// mEvents locks these fields too: the reading thread and timer threads use them.
		private readonly Queue<Action> mEvents = new Queue<Action>();
		private object mConnection;
		private TcpClient mTcpClient;
		private ClientWebSocket mWebSocket;
		private bool mConnected;
		private AddressFamily mAddressFamily = AddressFamily.Unknown;
		private int mOwedAnswers;

		private readonly object mSendLock = new object();
		private SnipeClientPump mPump;

		public bool Connected
		{
			get { lock (mEvents) return mConnected; }
		}

		public bool ConnectedViaWebSocket
		{
			get { lock (mEvents) return mConnected && mWebSocket != null; }
		}

		public AddressFamily AddressFamily
		{
			get { lock (mEvents) return mAddressFamily; }
		}

		public void Connect(string host, int port)
		{
			Open(new TcpClient(), null, host, port);
		}

		/// <summary>
		/// Connects to ws://host:port/.
		/// </summary>
		public void ConnectWebSocket(string host, int port)
		{
			Open(null, new ClientWebSocket(), host, port);
		}

		/// <summary>
		/// Raises no event; whatever the old connection still had queued is dropped.
		/// </summary>
		public void Disconnect()
		{
			lock (mEvents)
			{
				if (mTcpClient != null)
					mTcpClient.Close();
				if (mWebSocket != null)
					mWebSocket.Abort();
				mConnection = mTcpClient = null;
				mWebSocket = null;
				mConnected = false;
				mAddressFamily = AddressFamily.Unknown;
				mOwedAnswers = 0;
			}
		}

		/// <summary>
		/// Does nothing while not connected.
		/// </summary>
		public void SendRequest(string cmd, ExpandoObject args = null)
		{
			ExpandoObject request = new ExpandoObject();
			request["type"] = cmd;
			if (args != null)
			{
				foreach (string key in args.GetDynamicMemberNames())
					request[key] = args[key];
			}

			TcpClient tcp;
			ClientWebSocket ws;
			lock (mEvents)
			{
				if (!mConnected)
					return;
				tcp = mTcpClient;
				ws = mWebSocket;
				mOwedAnswers++;
			}

			byte[] bytes = Encoding.UTF8.GetBytes(request.ToJSONString() + (ws == null ? "\n" : ""));
			try
			{
				lock (mSendLock)
				{
					if (ws != null)
						ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
					else
						tcp.GetStream().Write(bytes, 0, bytes.Length);
				}
			}
			catch (Exception)
			{
				// The reading thread reports the broken connection as ConnectionLost.
			}
		}

		private void Open(TcpClient tcp, ClientWebSocket ws, string host, int port)
		{
			Disconnect();
			lock (mEvents)
			{
				mConnection = (object)tcp ?? ws;
				mTcpClient = tcp;
				mWebSocket = ws;
				mOwedAnswers = 1;
			}

			if (mPump == null)
			{
				mPump = new GameObject("SnipeClient").AddComponent<SnipeClientPump>();
				GameObject.DontDestroyOnLoad(mPump.gameObject);
				mPump.client = this;
			}

			Thread thread = new Thread(() => Run(tcp, ws, host, port));
			thread.IsBackground = true;
			thread.Start();
		}

		// The connection's thread.
		private void Run(TcpClient tcp, ClientWebSocket ws, string host, int port)
		{
			object connection = (object)tcp ?? ws;
			AddressFamily family = AddressFamily.Unknown;
			Func<string> read;
			try
			{
				if (tcp != null)
				{
					tcp.Connect(host, port);
					IPAddress address = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address;
					family = address.IsIPv4MappedToIPv6 ? AddressFamily.InterNetwork : address.AddressFamily;
					read = new StreamReader(tcp.GetStream(), new UTF8Encoding(false)).ReadLine;
				}
				else
				{
					ws.ConnectAsync(new Uri("ws://" + host + ":" + port + "/"), CancellationToken.None).Wait();
					read = () => ReceiveMessage(ws);
				}
			}
			catch (Exception e)
			{
				ExpandoObject error = new ExpandoObject();
				error["error"] = (e.InnerException ?? e).Message;
				Post(connection, true, () => { Disconnect(); Raise(ConnectionFailed, error); });
				return;
			}

			Post(connection, false, () =>
			{
				lock (mEvents)
				{
					mConnected = true;
					mAddressFamily = family;
				}
				Raise(ConnectionSucceeded, null);
			});

			try
			{
				string line;
				while ((line = read()) != null)
				{
					if (line.Trim().Length == 0)
						continue;
					ExpandoObject data = ExpandoObject.FromJSONString(line);
					string text = line;
					Post(connection, false, () =>
					{
						if (data != null)
							Raise(DataReceived, data);
						else
							Debug.LogWarning("[SnipeClient] Not a JSON object: " + text);
					});
				}
			}
			catch (Exception)
			{
				// Closed by Disconnect, or broken.
			}
			Post(connection, true, () => { Disconnect(); Raise(ConnectionLost, null); });
		}

		private static string ReceiveMessage(ClientWebSocket ws)
		{
			byte[] buffer = new byte[8192];
			MemoryStream message = new MemoryStream();
			WebSocketReceiveResult result;
			do
			{
				result = ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
				if (result.MessageType == WebSocketMessageType.Close)
					return null;
				message.Write(buffer, 0, result.Count);
			}
			while (!result.EndOfMessage);
			return Encoding.UTF8.GetString(message.ToArray());
		}

		/// <summary>
		/// Queues an event of the given connection for the main thread; one from a connection that
		/// has since been closed or replaced is dropped. Each event settles one owed answer, and the
		/// end of a connection all of them.
		/// </summary>
		private void Post(object connection, bool closes, Action action)
		{
			lock (mEvents)
			{
				if (connection != mConnection)
					return;
				mOwedAnswers = closes ? 0 : Math.Max(0, mOwedAnswers - 1);
				mEvents.Enqueue(() =>
				{
					if (connection == mConnection)
						action();
				});
				Monitor.PulseAll(mEvents);
			}
		}

		private static void Raise(DataCallback handler, ExpandoObject data)
		{
			if (handler != null)
				handler(data);
		}

		/// <summary>
		/// Raises the queued events; called once a frame on the main thread.
		/// </summary>
		internal void Pump()
		{
			lock (mEvents)
			{
				DateTime until = DateTime.UtcNow.AddMilliseconds(ANSWER_TIMEOUT);
				while (mOwedAnswers > 0 && DateTime.UtcNow < until)
				{
					Monitor.Wait(mEvents, 50);
				}
				mOwedAnswers = 0;
			}

			// One at a time, so that an exception in a handler leaves the rest for the next frame.
			while (true)
			{
				Action action;
				lock (mEvents)
				{
					if (mEvents.Count == 0)
						return;
					action = mEvents.Dequeue();
				}
				action();
			}
		}
	}

	/// <summary>
	/// Pumps a SnipeClient's events on the main thread, once a frame.
	/// </summary>
	public class SnipeClientPump : MonoBehaviour
	{
		internal SnipeClient client;

		private void Update()
		{
			if (client != null)
				client.Pump();
		}
	}
}
