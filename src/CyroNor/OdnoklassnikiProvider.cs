/*
 * Registers the Odnoklassniki network type with the shared provider base, while every override has
 * an empty body, so initialization, profile and friend requests, payment, invite and wall-post
 * calls do nothing and fire no events.
 */
namespace CyroNor
{
	namespace Social
	{
		public class OdnoklassnikiProvider : SocNetProvider
		{
			public OdnoklassnikiProvider() : base( SocialNetworkType.ODNOKLASSNIKI )
			{
			}

			public override void Init( ExpandoObject parameters, string private_key = null )
			{
			}

			protected override void DoRequestProfiles( string[] userids, DataCallback callback )
			{
			}

			protected override void DoRequestAppFriends()
			{
			}

			protected override void DoRequestFriends()
			{
			}

			public override void ShowPaymentWindow( float price = 0f, string id = "", string name = "" )
			{
			}

			public override void ShowInviteWindow( string text = "" )
			{
			}

			public override void WallPost( string title, string text, string image_url = "", ExpandoObject extra_params = null )
			{
			}
		}
	}
}
