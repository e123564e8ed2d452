namespace CyroNor.Social
{
	/// <summary>
	/// A provider that can post on another user's wall.
	/// </summary>
	public interface ISocNetUserWallPoster
	{
		void UserWallPost(string user_id, string title, string text, string image_id = "", ExpandoObject extra_params = null);
	}

	/// <summary>
	/// A provider that can send users an in-app request.
	/// </summary>
	public interface ISocNetUserRequestSender
	{
		void SendUserRequest(string user_id, string title, string text, ExpandoObject extra_data = null);
		void SendUserRequest(string[] user_ids, string title, string text, ExpandoObject extra_data = null);
	}

	/// <summary>
	/// Answers with SocialNetwork.OnlineFriendsEvent.
	/// </summary>
	public interface ISocNetOnlineFriendsRequester
	{
		void RequestOnlineFriends();
	}

	/// <summary>
	/// Answers with SocialNetwork.InvitableFriendsEvent.
	/// </summary>
	public interface ISocNetInvitableFriendsRequester
	{
		void RequestInvitabeFriends();
	}
}
