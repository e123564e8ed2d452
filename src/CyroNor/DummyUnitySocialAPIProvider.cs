/*
 * Stands in for a social network on the device. Init gives the viewer a random GUID kept in
 * PlayerPrefs, builds a fixed profile named Player with a placeholder avatar and fires
 * InitializedEvent. A profile request is answered only for the viewer. Payment, invite and
 * wall-post calls fire NonLocalLoginNeededEvent instead of doing anything.
 */
using CyroNor.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace CyroNor
{
    namespace Social
    {
        public class DummyUnitySocialAPIProvider : SocNetProvider
        {
            public const string FAKE_UID_KEY = "com.cyronor.social.DummyUnitySocialAPIProvider.fake_uid";
            public const string DUMMY_AVATAR_URL = "https://cdn.example/dummyavatar50.png";

            private static DummyUnitySocialAPIProvider sInstance;

            private DataCallback mRequestProfilesCallbalck;

            private SocialUserProfile mFakeViewerProfile;

            /// <summary>
            /// Returns the most recently constructed provider, since every constructor call stores
            /// itself in sInstance; the getter only constructs one when none exists yet.
            /// </summary>
            public static DummyUnitySocialAPIProvider Instance
            {
                get
                {
                    if (sInstance == null)
                    {
                        new DummyUnitySocialAPIProvider();
                    }
                    return sInstance;
                }
            }

            public DummyUnitySocialAPIProvider() : base(SocialNetworkType.UNITY_SOCIAL_API)
            {
                sInstance = this;
            }


            public override void Init(ExpandoObject parameters = null, string private_key = null)
            {
                OnInit();
            }


            private void OnInit()
            {
                // The stored id is reused across sessions, so the viewer keeps the same fake id;
                // an empty or missing one is replaced by a new GUID and written back.
                mViewerID = PlayerPrefs.GetString(FAKE_UID_KEY, "");
                if (string.IsNullOrEmpty(mViewerID))
                {
                    mViewerID = System.Guid.NewGuid().ToString();
                }
                PlayerPrefs.SetString(FAKE_UID_KEY, mViewerID);

                mFakeViewerProfile = new SocialUserProfile(mViewerID, NetworkType);
                mFakeViewerProfile.name = "Player";
                mFakeViewerProfile.photo_small = DUMMY_AVATAR_URL;
                mFakeViewerProfile.photo_medium = DUMMY_AVATAR_URL;
                SetProfileData(mFakeViewerProfile);

                mInitialized = true;
                DispatchEvent(SocialNetwork.InitializedEvent);
            }


            protected override void DoRequestProfiles(string[] userids, DataCallback callback)
            {
                // Answers only a request for exactly one id equal to the viewer, and only when a
                // callback is given. The result goes out as ProfilesEvent with the fake profile,
                // not through the callback, and any other request gets no reply.
                if (userids.Length == 1 && userids[0] == mViewerID && callback != null)
                {
                    List<SocialUserProfile> profiles = new List<SocialUserProfile>();
                    profiles.Add(mFakeViewerProfile);
                    DispatchEvent(SocialNetwork.ProfilesEvent, profiles);
                }
            }

            protected override void DoRequestAppFriends()
            {
            }

            protected override void DoRequestFriends()
            {
            }

            public override void ShowPaymentWindow(float price = 0f, string id = "", string name = "")
            {
                // Tells listeners that a real network login is needed for payments; the invite and
                // wall-post calls below do the same.
                DispatchEvent(SocialNetwork.NonLocalLoginNeededEvent);
            }

            public override void ShowInviteWindow(string text = "")
            {
                DispatchEvent(SocialNetwork.NonLocalLoginNeededEvent);
            }

            public override void WallPost(string title, string text, string image_url = "", ExpandoObject extra_params = null)
            {
                DispatchEvent(SocialNetwork.NonLocalLoginNeededEvent);
            }
        }
    }
}
