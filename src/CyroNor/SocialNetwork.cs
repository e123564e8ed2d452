/*
 * Acts as a static front for one active social network provider. Init picks the provider class
 * from an integer network code and initializes it. Every request method forwards to that provider
 * only once it reports itself initialized, and does nothing otherwise. Results reach callers
 * through static delegate fields, which providers fire with DispatchEvent; profile lists are
 * delivered directly, the other events through a shared EventDispatcher.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyroNor
{
	namespace Social
	{

		public class SocialNetwork
		{
			/// <summary>
			/// Network codes for callers that pass them as int.
			/// </summary>
			public static class ESocialNetwork
			{
				public const int VK = SocialNetworkType.VKONTAKTE;
			}

			public delegate void SocNetEventHandler( DataEventArgs e );
			public delegate void SocialProfilesEventHandler( List<SocialUserProfile> profiles );

			/// <summary>
			/// These handlers are plain static fields, so callers subscribe with += and a null
			/// field means no listener; providers pass the field itself to DispatchEvent.
			/// </summary>
			public static SocNetEventHandler InitializedEvent;
			public static SocNetEventHandler InitializationFailedEvent;
			public static SocNetEventHandler ErrorEvent;

			public static SocialProfilesEventHandler ProfilesEvent;
			public static SocialProfilesEventHandler FriendsEvent;
			public static SocialProfilesEventHandler ApplicationFriendsEvent;
			public static SocialProfilesEventHandler InvitableFriendsEvent;
			public static SocialProfilesEventHandler OnlineFriendsEvent;

			public static SocNetEventHandler BalanceChangedEvent;
			public static SocNetEventHandler WallPostEvent;
			public static SocNetEventHandler ImageUploadedEvent;
			public static SocNetEventHandler UsersInvitedEvent;
			public static SocNetEventHandler UsersRequestSentEvent;
			public static SocNetEventHandler UsersRequestFailedEvent;
			public static SocNetEventHandler LogoutEvent;
			public static SocNetEventHandler NonLocalLoginNeededEvent;
			public static SocNetEventHandler DialogClosedEvent;

			/// <summary>
			/// The single active provider; replaced by Init or the Provider setter and cleared by
			/// Logout.
			/// </summary>
			private static SocNetProvider mProvider = null;

			internal event SocNetEventHandler DataReceived;

			private static EventDispatcher mDispatcher = new EventDispatcher();

			/// <summary>
			/// Any attempt to construct it throws, since all state and behaviour are static.
			/// </summary>
			public SocialNetwork()
			{
				throw new SocNetException( "SocialNetwork is a factory class, use static methods instead" );
			}

			public static void Init( int networktype, ExpandoObject parameters = null, string private_key = null )
			{
				// Calling Init again for the network already initialized creates no new provider
				// and only fires InitializedEvent again.
				if ( Initialized && NetworkType.Equals( networktype ) )
				{
					DispatchEvent( InitializedEvent );
					return;
				}

				// VK
				if ( networktype == SocialNetworkType.VKONTAKTE )
				{
					mProvider = new VKProvider();
				}
				// OK
				else if ( networktype == SocialNetworkType.ODNOKLASSNIKI )
				{
					mProvider = new OdnoklassnikiProvider();
				}
				// FB
				else if ( networktype == SocialNetworkType.FACEBOOK )
				{
					mProvider = new FacebookProvider();
				}
				// Unity Mock API
				else if ( networktype == SocialNetworkType.UNITY_SOCIAL_API )
				{
					mProvider = new DummyUnitySocialAPIProvider();
				}
				// Dummy
				else if ( networktype == SocialNetworkType.DUMMY_UNITY_SOCIAL_API )
				{
					mProvider = new DummyUnitySocialAPIProvider();
				}

				// An unrecognized code leaves the previous provider in mProvider, and that
				// provider is initialized again with the new parameters; with no earlier provider
				// nothing happens.
				if ( mProvider != null )
				{
					mProvider.Init( parameters, private_key );
				}
			}



			/// <summary>
			/// VK and Facebook ids are appended to a fixed profile address; any other network gets
			/// an empty string.
			/// </summary>
			public static string GetUserPage( int networktype, string userid )
			{
				// VK
				if ( networktype == SocialNetworkType.VKONTAKTE )
				{
					return "https://vk.com/id" + userid;
				}
				// FB
				else if ( networktype == SocialNetworkType.FACEBOOK )
				{
					return "https://www.facebook.com/profile.php?id=" + userid;
				}
				return "";
			}

			public static SocNetProvider Provider
			{
				get { return mProvider; }
				set
				{
					if ( mProvider != value )
					{
						mProvider = value;
					}
				}
			}


			public static bool Initialized
			{
				// Both a provider and its own Initialized flag are required, so every forwarding
				// method below is ignored before Init and after Logout.
				get { return mProvider != null && mProvider.Initialized; }
			}

			public static SocialNetworkType NetworkType
			{
				get
				{
					if ( mProvider == null )
					{
						// Without a provider the type reports NONE instead of null.
						return new SocialNetworkType( SocialNetworkType.NONE );
					}
					return mProvider.NetworkType;
				}
			}

			public static string ViewerID
			{
				get
				{
					if ( Initialized )
						return mProvider.ViewerID;
					return "";
				}
			}

			public static SocialUserProfile ViewerProfile
			{
				get
				{
					if ( Initialized )
						return mProvider.ViewerProfile;
					return null;
				}
			}


			public static void Logout()
			{
				if ( Initialized )
				{
					// Clearing the provider after logout makes Initialized false, so Init is
					// needed before any further request.
					Provider.Logout();
					Provider = null;
				}
			}

			public static void RequestProfiles( string userids )
			{
				if ( Initialized )
					Provider.RequestProfiles( userids );
			}
			public static void RequestProfiles( string[] userids )
			{
				if ( Initialized )
					Provider.RequestProfiles( userids );
			}

			public static void RequestAppFriends()
			{
				if ( Initialized )
					Provider.RequestAppFriends();
			}

			public static void RequestFriends()
			{
				if ( Initialized )
					Provider.RequestFriends();
			}

			public static void ShowPaymentWindow( float price = 0f, string id = "", string name = "" )
			{
				if ( Initialized )
					Provider.ShowPaymentWindow( price, id, name );
			}

			public static void ShowInviteWindow( string text = "" )
			{
				if ( Initialized )
					Provider.ShowInviteWindow( text );
			}

			public static void WallPost( string title, string text, string image = "", ExpandoObject extra_params = null )
			{
				if ( Initialized )
					Provider.WallPost( title, text, image, extra_params );
			}

			/// <summary>
			/// Providers that cannot post to another user's wall post to the viewer's own wall
			/// instead, prefixing the cached name: first name "A", last name "B" and text "hi" give
			/// "A B, hi". With no cached profile for that id nothing is posted.
			/// </summary>
			public static void UserWallPost( string user_id, string title, string text, string image_id = "", ExpandoObject extra_params = null )
			{
				if ( Initialized )
				{
					if ( Provider is ISocNetUserWallPoster )
					{
						( Provider as ISocNetUserWallPoster ).UserWallPost( user_id, title, text, image_id, extra_params );
					}
					else
					{
						SocialUserProfile userprofile = Provider.GetCachedProfile( user_id );
						if ( userprofile != null )
						{
							Provider.WallPost( title, userprofile.first_name + " " + userprofile.last_name + ", " + text, image_id, extra_params );
						}
					}
				}
			}

			public static void SendUserRequest( string user_id, string title, string text )
			{
				SendUserRequest( user_id, title, text, null );
			}

			/// <summary>
			/// Without request support, a single-user request falls back to the wall post above, so
			/// it depends on that user's cached profile.
			/// </summary>
			public static void SendUserRequest( string user_id, string title, string text, ExpandoObject extra_data )
			{
				if ( Initialized )
				{
					if ( Provider is ISocNetUserRequestSender )
					{
						( Provider as ISocNetUserRequestSender ).SendUserRequest( user_id, title, text, extra_data );
					}
					else
					{
						UserWallPost( user_id, title, text, "", extra_data );
					}
				}
			}

			/// <summary>
			/// The several-user form has no fallback: a provider without request support only logs
			/// a message.
			/// </summary>
			public static void SendUserRequest( string[] user_ids, string title, string text, ExpandoObject extra_data = null )
			{
				if ( Initialized )
				{
					if ( Provider is ISocNetUserRequestSender )
					{
						( Provider as ISocNetUserRequestSender ).SendUserRequest( user_ids, title, text, extra_data );
					}
					else
					{
						Debug.Log( "Provider is not ISocNetUserRequestSender!" );
					}
				}
			}

			public static void ShowUserPage( string user_id )
			{
				if ( Initialized )
					Provider.ShowUserPage( user_id );
			}


			public static void SetProfileData( ExpandoObject data )
			{
				if ( Initialized )
					Provider.SetProfileData( data );
			}

			public static void SetProfileData( SocialUserProfile profile )
			{
				if ( Initialized )
					Provider.SetProfileData( profile );
			}

			public static bool hasProfileData( string id )
			{
				return ( Initialized ) && ( Provider.HasProfileData( id ) );
			}

			/// <summary>
			/// Reads false and ignores assignments while no provider is initialized, so a value set
			/// before Init is lost.
			/// </summary>
			public static bool CacheAppFriends
			{
				get
				{
					if ( !Initialized )
						return false;
					return Provider.mCacheAppFriends;
				}
				set
				{
					if ( Initialized )
						Provider.mCacheAppFriends = value;
				}
			}





			////////////////////////////////////
			////        Event handling      ////
			////////////////////////////////////

			public static void DispatchEvent( Delegate handler, string text )
			{
				mDispatcher.DispatchEvent( handler, text );
			}
			public static void DispatchEvent( Delegate handler, ExpandoObject data = null )
			{
				mDispatcher.DispatchEvent( handler, data );
			}
			public static void DispatchEvent( string event_name, ExpandoObject data )
			{
				mDispatcher.DispatchEvent( event_name, data );
			}
			/// <summary>
			/// Profile lists bypass the shared dispatcher and call each subscriber in turn with
			/// DynamicInvoke. A null handler means no subscribers, and nothing happens. An
			/// exception from one subscriber comes out wrapped in TargetInvocationException and
			/// stops the rest.
			/// </summary>
			public static void DispatchEvent( Delegate handler, List<SocialUserProfile> profiles )
			{
				if ( handler != null )
				{
					foreach ( Delegate del in handler.GetInvocationList() )
					{
						del.DynamicInvoke( profiles );
					}
				}
			}
		}
	}
}
