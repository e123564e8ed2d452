/*
 * Links a social network login to the game server login. At Start it re-initializes the network
 * remembered from the last successful server login. Once the network reports initialization, it
 * requests the viewer's profile and then connects to the server if not already logged in. On
 * connection it logs in with a name and password derived from the viewer's network type and id; on
 * success it stores the network and sends the saved stage index as the player's level. Connection
 * handlers are attached just before Connect and removed after either outcome, so each attempt
 * reacts once.
 */
using UnityEngine;

using CyroNor;
using CyroNor.Social;

namespace CyroNor.TapOdyssey
{
    public class SocialController : MonoBehaviour
    {
        private void Start()
        {
            if (!SocialNetwork.Initialized)
            {
                SocialNetwork.InitializedEvent += OnSocNetInitialized;

                // Empty when no server login has succeeded yet; SocNetLogin must then be called to
                // start.
                string login_network = PlayerPrefs.GetString("com.cyronor.tapodyssey.LoginNetwork", "");
                if (!string.IsNullOrEmpty(login_network))
                {
                    SocNetLogin(SocialNetworkType.GetIDByStringID(login_network));
                }
            }
        }


        public void SocNetLogin(int networktype)
        {
            SocialNetwork.Init(networktype);
        }


        private void OnSocNetInitialized(DataEventArgs e)
        {
            Debug.Log("[SocialController] OnSocNetInitialized");
            // Removing before adding keeps repeated initialization from subscribing the handler
            // twice.
            SocialNetwork.ProfilesEvent -= OnPlayerProfile;
            SocialNetwork.ProfilesEvent += OnPlayerProfile;

            SocialNetwork.RequestProfiles(SocialNetwork.ViewerID);
        }


        /// <summary>
        /// The received list is not read; only the viewer profile on SocialNetwork is used later.
        /// </summary>
        private void OnPlayerProfile(System.Collections.Generic.List<SocialUserProfile> profiles)
        {
            Debug.Log("[SocialController] Social Profile received");
            // An existing login skips the connect step.
            if (!Server.Instance.LoggedIn)
            {
                Server.Instance.ConnectionSucceeded -= Server_ConnectionSucceeded;
                Server.Instance.ConnectionSucceeded += Server_ConnectionSucceeded;
                Server.Instance.ConnectionFailed -= Server_ConnectionFailed;
                Server.Instance.ConnectionFailed += Server_ConnectionFailed;
                Server.Instance.Connect();
            }
        }


        private void Server_ConnectionSucceeded(ExpandoObject data = null)
        {
            Debug.Log("[SocialController] Server Connection succeeded");
            Server.Instance.ConnectionSucceeded -= Server_ConnectionSucceeded;
            Server.Instance.ConnectionFailed -= Server_ConnectionFailed;

            Server.Instance.LoginSucceeded -= Server_LoginSucceeded;
            Server.Instance.LoginSucceeded += Server_LoginSucceeded;
            Server.Instance.LoginFailed -= Server_LoginFailed;
            Server.Instance.LoginFailed += Server_LoginFailed;

            // Combines network and id, so network string id "net" and id "42" give "$net$42", and
            // the same viewer maps to the same name on every session.
            string name = "$" + SocialNetwork.ViewerProfile.network_type.StringID + "$" + SocialNetwork.ViewerProfile.id;
            // The network id plus a fixed suffix; Server.Login hashes it with MD5 before sending.
            string password = SocialNetwork.ViewerProfile.id + "PASSWORD_SALT_PLACEHOLDER";

            Server.Instance.Login(name, password);
        }


        private void Server_ConnectionFailed(ExpandoObject data = null)
        {
            Debug.Log("[SocialController] Server Connection failed");
            Server.Instance.ConnectionSucceeded -= Server_ConnectionSucceeded;
            // No retry is made; only a new profile event starts another connect.
            Server.Instance.ConnectionFailed -= Server_ConnectionFailed;
        }


        private void Server_LoginSucceeded(ExpandoObject data=null)
        {
            Debug.Log("[SocialController] Server_LoginSucceeded");
            // Stored so Start can restore this network automatically on the next launch.
            PlayerPrefs.SetString("com.cyronor.tapodyssey.LoginNetwork", SocialNetwork.NetworkType.StringID);

            //  send level to server
            int stage_index = PlayerPrefs.GetInt("com.cyronor.tapodyssey.StageIndex", 1);
            // The stage index defaults to 1 when none has been saved.
            Server.Instance.SetLevel(stage_index);
        }


        private void Server_LoginFailed(ExpandoObject data=null)
        {
            Debug.Log("[SocialController] Server_LoginFailed " + (data != null ? data.ToJSONString() : ""));
        }
    }
}
