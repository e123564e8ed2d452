/*
 * Wraps a ServerCommunicator in a Unity singleton component that connects to the game server, logs
 * users in, registers them, and sets or reads account attributes. Outgoing calls build
 * ExpandoObject argument maps and go out through Request or the communicator's Login. Replies
 * arrive through the communicator's events and are routed by their "type" field to the login,
 * register or attribute handlers. Results are not raised directly: DispatchEvent queues each event
 * with its data, and Update invokes the queued events on a later frame. The stored login name and
 * password hash are shared by login and registration, so an unknown user is registered and then
 * logged in again automatically.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using UnityEngine;
using CyroNor;
using CyroNor.Social;

using CyroNor.Snipe;

namespace CyroNor.TapOdyssey
{
    public class Server : MonoBehaviour
    {
        /// <summary>
        /// Fallback endpoint, used when the GAME_SERVER_HOST or GAME_SERVER_PORT environment
        /// variable is unset.
        /// </summary>
        const string SERVER_HOST = "game-server.example";
        const int SERVER_PORT = 2801;

        private ServerCommunicator mCommunicator;
        /// <summary>
        /// Last login name and MD5 password hash, kept so a failed login can register and the
        /// registration reply can log in again with the same credentials.
        /// </summary>
        private string mLoginName;
        private string mLoginPasswordMD5;
        /// <summary>
        /// Set from the "id" field of a successful login reply.
        /// </summary>
        private string mUserID;

        private static Server mInstance;


        #region  -------------------------------  Events  -------------------------------

        public event ServerEventHandler ConnectionSucceeded;
        public event ServerEventHandler ConnectionFailed;

        public event ServerEventHandler LoginSucceeded;
        public event ServerEventHandler LoginFailed;
        public event ServerEventHandler LoggedOut;

        public event ServerEventHandler RegistrationFailed;

        public event ServerEventHandler UserShortInfo;
        /// <summary>
        /// Tag echoed back in kit/attr.getMulti replies; OnGetMultiResponse raises UserShortInfo
        /// only for replies carrying it.
        /// </summary>
        private const string REQUEST_TAG_GET_USER_SHORT_INFO = "GetUserShortInfo";

        #endregion


        /// <summary>
        /// Every public event uses this signature; data is the server reply, or null for connection
        /// events.
        /// </summary>
        public delegate void ServerEventHandler(ExpandoObject data=null);

        

        //  Singleton
        public static Server Instance
        {
            // Reuses a Server already in the scene before creating one; a created object is marked
            // DontDestroyOnLoad so it survives scene changes.
            get
            {
                if (mInstance == null)
                {
                    mInstance = FindObjectOfType<Server>();
                    if (mInstance == null)
                    {
                        GameObject obj = new GameObject("Server");
                        DontDestroyOnLoad(obj);
                        mInstance = obj.AddComponent<Server>();
                    }
                }
                return mInstance;
            }
        }

        public Server()
        {
            mCommunicator = new ServerCommunicator();
            // Environment variables override the built-in endpoint; a port variable that is not a
            // number makes Convert.ToInt32 throw here.
            mCommunicator.Init(Environment.GetEnvironmentVariable("GAME_SERVER_HOST") ?? SERVER_HOST, Convert.ToInt32(Environment.GetEnvironmentVariable("GAME_SERVER_PORT") ?? SERVER_PORT.ToString()));

            mCommunicator.ConnectionSucceeded += OnConnected;
            mCommunicator.ConnectionFailed += OnConnectionFailed;
            // A lost connection is reported through the same ConnectionFailed event as a failed
            // attempt.
            mCommunicator.ConnectionLost += OnConnectionFailed;
            mCommunicator.DataReceived += OnServerResponse;
        }


        public void Request(string cmd, ExpandoObject args=null)
        {
            // Arguments containing a password member are left out of the log line.
            Debug.Log("<b><i><color=lime>request:</color></i> " + cmd + "</b> " + ((args == null || args.HasMember("password")) ? "" : args.ToJSONString()) + "\n\n");
            // When not connected, the request is dropped with no error or event.
            if (mCommunicator != null && mCommunicator.Connected)
            {
                mCommunicator.Request(cmd, args);
            }
        }


        public void Connect()
        {
            if (mCommunicator != null)
            {
                mCommunicator.Connect();
            }
        }


        public void Disconnect()
        {
            Logout();
            if (mCommunicator != null)
            {
                mCommunicator.Disconnect();
            }
        }


        public void Login(string name, string pwd)
        {
            // An empty password is sent as an empty string rather than as the hash of an empty
            // string.
            LoginMD5(name, pwd.Length > 0 ? CalculateMD5Hash(pwd) : "");
        }


        public void LoginMD5(string name, string md5pwd)
        {
            // Repeated calls for the user already logged in send nothing; a different name logs in
            // again.
            if (LoggedIn && mLoginName == name)
            {
                return;
            }

            mLoginName = name;
            // Saved so OnLogin can register with them and OnRegister can retry the login.
            mLoginPasswordMD5 = md5pwd;

            ExpandoObject args = new ExpandoObject();
            args["name"] = name;
            args["password"] = md5pwd;

            if (mCommunicator != null)
            {
                mCommunicator.Login(args);
            }
        }


        public void RegisterUser(string name, string password)
        {
            mLoginName = name;
            // Null or empty passwords become an empty string, matching how Login treats empty
            // input.
            mLoginPasswordMD5 = (String.IsNullOrEmpty(password)) ? "" : CalculateMD5Hash(password);
            RegisterUserMD5();
        }

        private void RegisterUserMD5()
        {
            ExpandoObject args = new ExpandoObject();
            args["name"] = mLoginName;
            args["password"] = mLoginPasswordMD5;

            args["register"] = true;

            // Network type and id are attached only once the social network has initialized.
            if (SocialNetwork.Initialized)
            {
                args["networktype"] = SocialNetwork.ViewerProfile.network_type.StringID;
                args["networkid"] = SocialNetwork.ViewerProfile.id;
            }

            // Sent through Request, so registration is skipped silently when not connected.
            Request("user.register", args);
        }


        public void Logout()
        {
            if (mCommunicator != null)
            {
                mCommunicator.Logout();
            }
        }


        public void SetAttribute(string key, object value)
        {
            ExpandoObject args = new ExpandoObject();
            args["key"] = key;
            args["val"] = value;

            Request("kit/attr.set", args);
        }


        public void SetLevel(int level)
        {
            SetAttribute("level", level);
        }


        public void SetBodyLevel(int level)
        {
            SetAttribute("bodyLevel", level);
        }


        public void SetBodySkin(string skin_id)
        {
            SetAttribute("bodySkin", skin_id);
        }


        public void RequestUserShortInfo(string network_type, string network_id)
        {
            ExpandoObject request = new ExpandoObject();
            request["tag"] = REQUEST_TAG_GET_USER_SHORT_INFO;
            // Only the level attribute is requested.
            string[] keys_required = new string[] { "level" };
            request["keys"] = keys_required;
            request["networkID"] = network_id;
            request["networkType"] = network_type;
            Request("kit/attr.getMulti", request);
        }


        /// <summary>
        /// Flattens the reply's list of key/val entries into an "attrs" object on the same data, so
        /// subscribers can read attributes by name; for example, data [{key:"level",val:5}] gives
        /// attrs.level = 5.
        /// </summary>
        private void OnGetMultiResponse(ExpandoObject data)
        {
            string tag = (string)data["tag"];
            string errorCode = (string)data["errorCode"];

            if (errorCode == "ok" && data.HasMember("data"))
            {
                ArrayList list = (ArrayList)data["data"];
                if (list != null)
                {
                    ExpandoObject attributes = new ExpandoObject();
                    for (int i = 0; i < list.Count; i++)
                    {
                        ExpandoObject item = (ExpandoObject)list[i];
                        attributes[(string)item["key"]] = item["val"];
                    }
                    data["attrs"] = attributes;
                }
            }

            // Replies with another tag or a non-ok error code are still processed but raise no
            // event.
            if (tag == REQUEST_TAG_GET_USER_SHORT_INFO && errorCode == "ok")
            {
                DispatchEvent(UserShortInfo, data);
            }
        }


        private void OnConnected(object sender, ExpandoObject data)
        {
            Debug.Log("Connected successfully");

            DispatchEvent(ConnectionSucceeded, null);
        }


        private void OnConnectionFailed(object sender, ExpandoObject data)
        {
            DispatchEvent(ConnectionFailed, null);
        }


        private void OnServerResponse(object sender, ExpandoObject data)
        {
            Debug.Log("Server says: " + data.ToJSONString());

            // Replies whose type is none of the three handled commands are only logged.
            string type = (string)data["type"];
            if (type == "user.login")
            {
                OnLogin(data);
            }
            else if (type == "user.register")
            {
                OnRegister(data);
            }
            else if (type == "kit/attr.getMulti")
            {
                OnGetMultiResponse(data);
            }
        }


        private void OnLogin(ExpandoObject data)
        {
            if (data != null && (string)data["errorCode"] == "ok")
            {
                // The name sent back by the server, when present and non-empty, replaces the one
                // used to log in.
                if (data.HasMember("name") && data["name"] != "")
                {
                    mLoginName = Convert.ToString(data["name"]);
                }
                mUserID = Convert.ToString(data["id"]);

                DispatchEvent(LoginSucceeded, data);
            }
            else
            {
                // LoginFailed is raised even when registration follows; because events are queued,
                // subscribers see it on a later frame, possibly after the register request has
                // gone out.
                DispatchEvent(LoginFailed, data);
                
                // userNotFound starts registration with the stored credentials, and OnRegister
                // then logs in again, so a new user goes from register to login with no caller
                // action.
                if (data != null && (string)data["errorCode"] == "userNotFound")
                {
                    //  try to register
                    RegisterUserMD5();
                }
            }
        }


        private void OnRegister(ExpandoObject data)
        {
            if (data != null && (string)data["errorCode"] == "ok")
            {
                // Repeats the login with the credentials saved by LoginMD5 or RegisterUser.
                LoginMD5(mLoginName, mLoginPasswordMD5);
            }
            else
            {
                DispatchEvent(RegistrationFailed, data);
            }
        }


        public bool Connected
        {
            get
            {
                return (mCommunicator != null && mCommunicator.Connected);
            }
        }


        public bool LoggedIn
        {
            get
            {
                return (mCommunicator != null && mCommunicator.LoggedIn);
            }
        }


        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes as 32 lowercase hex characters, two per byte from the
        /// "x2" format.
        /// </summary>
        public static string CalculateMD5Hash(string input)
        {
            MD5 md5 = MD5.Create();
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }


        void Update()
        {
            // Drains the whole queue each frame; events queued by handlers during the loop also
            // run before the frame ends.
            while (mDispatchEventQueue.Count > 0)
            {
                QueuedEvent item = mDispatchEventQueue.Dequeue();
                DoDispatchEvent(item.handler, item.data);
            }
        }


        /// <summary>
        /// Pairs a delegate with its payload. The delegate is captured when queued, so subscribers
        /// added afterwards miss that event and subscribers removed afterwards still receive it.
        /// </summary>
        internal class QueuedEvent
        {
            internal Delegate handler;
            internal ExpandoObject data = null;

            internal QueuedEvent(Delegate handler, ExpandoObject data)
            {
                this.handler = handler;
                this.data = data;
            }
        }

        Queue<QueuedEvent> mDispatchEventQueue = new Queue<QueuedEvent>();

        private void DispatchEvent(Delegate handler, ExpandoObject data=null)
        {
            mDispatchEventQueue.Enqueue(new QueuedEvent(handler, data));
        }

        /// <summary>
        /// DynamicInvoke calls the subscribers in order; if one throws, the exception is logged and
        /// the subscribers after it are not called for that event.
        /// </summary>
        private void DoDispatchEvent(Delegate handler, ExpandoObject data)
        {
            if (handler != null)
            {
                try
                {
                    handler.DynamicInvoke(data);
                }
                catch (Exception e)
                {
                    Debug.Log("[Server] DispatchEvent error: " + e + e.Message + "\nErrorData: " + data.ToJSONString());
                }
            }
        }


        void OnApplicationQuit()
        {
            Disconnect();
            // Clearing the instance lets a later Instance access find or create a new Server.
            mInstance = null;
        }
    }
}
