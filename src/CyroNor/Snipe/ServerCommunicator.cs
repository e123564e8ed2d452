/*
 * Wraps a SnipeClient connection and keeps its own connected, logging-in and logged-in flags,
 * which it updates from the client's callbacks before re-raising them as its own events. Init must
 * be called before Connect to set the addresses. Connect can arm a one-shot timer that switches to
 * WebSocket if no connection arrives within 10 seconds. After login, a 15-second timer sends a
 * ping whenever no other request has gone out for that long. Lag is measured by stamping outgoing
 * arguments with a tick count that the server echoes back.
 */
using System;
using System.Net.Sockets;
using System.Timers;
using Object = System.Object;

namespace CyroNor.Snipe
{
	public class ServerCommunicator
	{
		// variables
		private String mServerAddress;
		private Int32 mServerPort;
		private String mWebSocketServerAddress;
		private Int32 mWebSocketServerPort;

		/// <summary>
		/// Created once in the constructor; its four events are subscribed lazily by Connect and
		/// removed again by Disconnect.
		/// </summary>
		private SnipeClient mClient;

		/// <summary>
		/// Set true only by OnConnection; cleared by Init, Init6, Disconnect and
		/// HandleDisconnection.
		/// </summary>
		private Boolean mConnected;
		private Boolean mLoggedIn;
		private Boolean mLogining;

		private System.Timers.Timer mConnectTimer;

		private Boolean mPingAlive;
		private System.Timers.Timer mPingAliveTimer;

		public Boolean MeasureLag;
		public Int32 Lag { get; private set; }

		/// <summary>
		/// Request adds this key to outgoing arguments, and OnServerData looks for it in replies to
		/// compute Lag.
		/// </summary>
		private const String CLIENT_TIME_KEY = "_clientTime";

		public delegate void ServerCommunicatorEventHandler(ServerCommunicator sender, ExpandoObject data);

		public event ServerCommunicatorEventHandler ConnectionSucceeded;
		public event ServerCommunicatorEventHandler ConnectionFailed;
		public event ServerCommunicatorEventHandler ConnectionLost;
		public event ServerCommunicatorEventHandler DataReceived;


		/// <summary>
		/// Reports Unknown when there is no client, so IsIPv6 is then false.
		/// </summary>
		public AddressFamily AddressFamily
		{
			get
			{
				if (mClient == null)
				{
					return AddressFamily.Unknown;
				}

				return mClient.AddressFamily;
			}
		}

		public Boolean IsIPv6
		{
			get
			{
				return (this.AddressFamily == AddressFamily.InterNetworkV6);
			}
		}

		private Boolean mClentEventsHandlesSubscribed = false;

		public ServerCommunicator()
		{
			this.mConnected = false;
			this.mLoggedIn = false;

			this.mClient = new SnipeClient();
			mClentEventsHandlesSubscribed = false;

			this.PingAlive = true;
		}

		public void Init(String host, Int32 port)
		{
			// Without explicit WebSocket settings, the fallback uses the same host on port 80.
			Init(host, port, host, 80);
		}

		public void Init(String host, Int32 port, String ws_host, Int32 ws_port)
		{
			this.mServerAddress = host;
			this.mServerPort = port;

			this.mWebSocketServerAddress = ws_host;
			this.mWebSocketServerPort = ws_port;

			this.mConnected = false;
			this.mLoggedIn = false;
		}

		/// <summary>
		/// Changes only the plain socket address; the WebSocket host and port set by an earlier
		/// Init are kept.
		/// </summary>
		public void Init6(String host6, Int32 port6)
		{
			this.mServerAddress = host6;
			this.mServerPort = port6;

			this.mConnected = false;
			this.mLoggedIn = false;
		}

		public void Connect(Boolean try_web_socket_on_fail = false)
		{
			Boolean connected = this.Connected;
			UnityEngine.Debug.Log("[ServerCommunicator] Connect called. Connected = " + connected);

			if (!connected)
			{
				UnityEngine.Debug.Log("[ServerCommunicator] Trying to connect to " + mServerAddress + ":" + mServerPort);

				// The flag is reset only in Disconnect, so repeated Connect calls do not add
				// duplicate handlers.
				if (!mClentEventsHandlesSubscribed)
				{
					mClentEventsHandlesSubscribed = true;

					this.mClient.ConnectionSucceeded += OnConnection;
					this.mClient.ConnectionFailed += OnConnectionFailed;
					this.mClient.ConnectionLost += OnConnectionLost;
					this.mClient.DataReceived += OnServerData;
				}

				this.mClient.Connect(this.mServerAddress, this.mServerPort);

				if (try_web_socket_on_fail)
				{
					if (this.mConnectTimer == null)
					{
						// AutoReset is false, so the fallback fires at most once per Start, on a
						// thread-pool thread.
						this.mConnectTimer = new System.Timers.Timer(10000);
						this.mConnectTimer.AutoReset = false;
						this.mConnectTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnConnectTimerComplete);
					}

					// Stopping and restarting makes each Connect call begin a fresh 10-second
					// countdown.
					this.mConnectTimer.Stop();
					this.mConnectTimer.Start();
				}
			}
		}

		public void ConnectWebSocket()
		{
			if (!this.mConnected)
			{
				// Cancels the pending automatic fallback, so a second WebSocket attempt is not
				// started.
				if (this.mConnectTimer != null)
				{
					this.mConnectTimer.Stop();
				}

				this.mClient.ConnectWebSocket(this.mWebSocketServerAddress, this.mWebSocketServerPort);
			}
		}

		public void Request(String cmd)
		{
			Request(cmd, null);
		}

		public void Request(String cmd, ExpandoObject args)
		{
			if (this.mConnected)
			{
				// The stamp is only added to a non-null argument object, so Request(cmd) without
				// arguments never measures lag.
				if (this.MeasureLag && this.LoggedIn && args != null)
				{
					args[CLIENT_TIME_KEY] = Environment.TickCount;
				}

				this.mClient.SendRequest(cmd, args);

				// Restarting here also starts the ping timer for the first time, so pings begin
				// only after the first sent request and fire 15 s after the latest one.
				if (mPingAliveTimer != null)
				{
					mPingAliveTimer.Stop();
					mPingAliveTimer.Start();
				}
			}
		}

		public void Login(ExpandoObject args)
		{
			// Cleared only by OnLogin or by a disconnection. While not connected Request sends
			// nothing, so no login is marked as in progress.
			if (mLogining || !this.mConnected)
			{
				return;
			}

			this.mLogining = true;
			this.Request("user.login", args);
		}

		public void Logout()
		{
			this.mLoggedIn = false;
		}

		public void Disconnect()
		{
			if (this.mClient != null)
			{
				// Handlers are removed before disconnecting, so the client's own loss callback for
				// this disconnect does not reach OnConnectionLost; ConnectionFailed is raised
				// below instead.
				mClentEventsHandlesSubscribed = false;

				this.mClient.ConnectionSucceeded -= OnConnection;
				this.mClient.ConnectionFailed -= OnConnectionFailed;
				this.mClient.ConnectionLost -= OnConnectionLost;
				this.mClient.DataReceived -= OnServerData;

				this.mClient.SendRequest("common/user.logout");
				this.mClient.Disconnect();
			}

			this.mLoggedIn = false;
			this.mConnected = false;

			if (this.mConnectTimer != null)
			{
				this.mConnectTimer.Stop();
				this.mConnectTimer.Dispose();
				this.mConnectTimer = null;
			}

			// Callers get ConnectionFailed with null data for a disconnect they asked for.
			if (this.ConnectionFailed != null)
			{
				this.ConnectionFailed.Invoke(this, null);
			}
		}

		/// <summary>
		/// Runs on a timer thread; the mConnected check skips the fallback if OnConnection arrived
		/// first.
		/// </summary>
		private void OnConnectTimerComplete(System.Object sender, ElapsedEventArgs e)
		{
			if (!this.mConnected)
			{
				UnityEngine.Debug.Log("[ServerCommunicator] OnConnectTimerComplete... trying connect via WebSocket...");

				this.mClient.ConnectWebSocket(this.mWebSocketServerAddress, this.mWebSocketServerPort);
			}
		}

		// communicator events
		protected void OnConnection(ExpandoObject data)
		{
			UnityEngine.Debug.Log("[ServerCommunicator] Connection succeeded");

			this.mConnected = true;

			if (this.mConnectTimer != null)
			{
				this.mConnectTimer.Stop();
				this.mConnectTimer.Dispose();
				this.mConnectTimer = null;
			}

			// Clears any lag value left over from an earlier connection.
			this.Lag = 0;

			if (this.ConnectionSucceeded != null)
			{
				this.ConnectionSucceeded.Invoke(this, data);
			}
		}

		protected void OnConnectionFailed(ExpandoObject data)
		{
			UnityEngine.Debug.Log("[ServerCommunicator] Connection failed");

			// Flags are cleared before the event, so handlers that read Connected or LoggedIn
			// already see false.
			this.HandleDisconnection();
			if (this.ConnectionFailed != null)
			{
				this.ConnectionFailed.Invoke(this, data);
			}
		}

		protected void OnConnectionLost(ExpandoObject data)
		{
			this.HandleDisconnection();
			if (this.ConnectionLost != null)
			{
				this.ConnectionLost.Invoke(this, data);
			}
		}

		protected void HandleDisconnection()
		{
			this.mConnected = false;
			this.mLoggedIn = false;
			this.mLogining = false;
		}

		// server events
		protected void OnLogin(ExpandoObject data)
		{
			UnityEngine.Debug.Log("[ServerCommunicator] OnLogin");

			this.mLogining = false;

			// A missing or non-string errorCode makes the as-cast yield null, leaving mLoggedIn
			// false; mLogining is cleared either way, so Login can be retried.
			if (data != null && data["errorCode"] as String == "ok")
			{
				this.mLoggedIn = true;
			}

			UnityEngine.Debug.Log("[ServerCommunicator] logged in = " + this.mLoggedIn);
		}

		protected void OnLogout(ExpandoObject data)
		{
			this.mLoggedIn = false;
		}

		protected void OnServerData(ExpandoObject data)
		{
			if (data != null)
			{
				// Example: a request stamped at tick 50000 whose reply arrives at tick 50120 gives
				// Lag = 120 ms.
				if (data.HasMember(CLIENT_TIME_KEY))
				{
					Int32 client_time = Convert.ToInt32(data[CLIENT_TIME_KEY]);
					this.Lag = Environment.TickCount - client_time;
				}

				// Only login and logout replies change state here; every other type is just
				// forwarded below.
				switch ((String)data["type"])
				{
					case "user.login":
						this.OnLogin(data);
						break;
					case "user.logout":
						this.OnLogout(data);
						break;
					default:
						break;
				}
			}

			// Raised for every callback, including null data, after state has been updated.
			if (this.DataReceived != null)
			{
				this.DataReceived.Invoke(this, data);
			}
		}

		public Boolean Connected
		{
			get
			{
				var is_connected = (mClient != null) && mClient.Connected && this.mConnected;

				// When the local flag says connected but the client no longer does, the flags are
				// reset here, so only this read schedules the ConnectionFailed event; it runs on a
				// thread-pool timer about 1 ms later, not inside this getter. The timer variable
				// is captured so the callback can dispose of its own timer.
				if (this.mConnected && !is_connected)
				{
					this.HandleDisconnection();
					System.Threading.Timer timer = null;
					timer = new System.Threading.Timer((obj) =>
					{
						UnityEngine.Debug.Log("<b>[ServerCommunicator] DISCONNECT detected</b>");
						if (this.ConnectionFailed != null)
						{
							this.ConnectionFailed.Invoke(this, null);
						}
						timer.Dispose();
					}, null, 1, System.Threading.Timeout.Infinite);
				}

				return is_connected;
			}
		}

		public Boolean LoggedIn
		{
			get
			{
				// Reads Connected, so checking LoggedIn can also trigger the disconnect handling
				// above.
				return this.mLoggedIn && this.Connected;
			}
		}
		public Boolean ConnectedViaWebSocket
		{
			get
			{
				// Reads mConnected directly rather than Connected, so this check never runs the
				// disconnect detection.
				return this.mConnected && (this.mClient != null) && this.mClient.ConnectedViaWebSocket;
			}
		}

		public String ServerAddress
		{
			get
			{
				return this.mServerAddress;
			}
		}

		public Int32 ServerPort
		{
			get
			{
				return this.mServerPort;
			}
		}

		public String WebSocketServerAddress
		{
			get
			{
				return this.mWebSocketServerAddress;
			}
		}

		public Int32 WebSocketServerPort
		{
			get
			{
				return this.mWebSocketServerPort;
			}
		}

		public Boolean PingAlive
		{
			get
			{
				return mPingAlive;
			}

			set
			{
				mPingAlive = value;

				// Each true assignment creates a new, unstarted timer; Request starts it.
				if (mPingAlive)
				{
					mPingAliveTimer = new System.Timers.Timer(15000);
					mPingAliveTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnPingAliveTimer);
				}
				else
				{
					if (mPingAliveTimer != null)
					{
						mPingAliveTimer.Elapsed -= new System.Timers.ElapsedEventHandler(OnPingAliveTimer);
					}
				}
			}
		}

		#region client_only
		private void OnPingAliveTimer(Object sender, ElapsedEventArgs e)
		{
			// LoggedIn also checks Connected, so a dropped connection stops pings and triggers the
			// disconnect handling. With MeasureLag on, an empty argument object is sent so that
			// Request can stamp it.
			if (LoggedIn)
			{
				Request("kit/user.ping", this.MeasureLag ? new ExpandoObject() : null);
			}
		}
		#endregion
	}
}
