using UnityEngine;

namespace CyroNor.Social
{
	/// <summary>
	/// A user of a social network. Two profiles are equal when they have the same id on the same
	/// network, so lists built from different answers can be compared.
	/// </summary>
	public class SocialUserProfile
	{
		public string id;
		public SocialNetworkType network_type;

		public string first_name = "";
		public string last_name = "";
		public string photo_small = "";
		public string photo_medium = "";
		public string link = "";
		/// <summary>
		/// 1 male, 2 female.
		/// </summary>
		public int gender = 1;
		public bool online = false;
		public bool invitable = false;

		/// <summary>
		/// The downloaded photo_small, kept so that it is loaded once.
		/// </summary>
		public Texture2D loaded_photo_small = null;

		private string mName = null;

		public SocialUserProfile(string id, SocialNetworkType network_type)
		{
			this.id = id;
			this.network_type = network_type;
		}

		/// <summary>
		/// The name set for the profile, otherwise first and last name.
		/// </summary>
		public string name
		{
			get { return string.IsNullOrEmpty(mName) ? (first_name + " " + last_name).Trim() : mName; }
			set { mName = value; }
		}

		/// <summary>
		/// The user's id together with the network code, e.g. "$VK$12345", unique across networks.
		/// </summary>
		public string CombinedUserID
		{
			get { return "$" + network_type.StringID + "$" + id; }
		}

		public string GetTwoLineName()
		{
			if (string.IsNullOrEmpty(first_name))
				return name;
			return first_name + "\n" + last_name;
		}

		public override bool Equals(object obj)
		{
			SocialUserProfile other = obj as SocialUserProfile;
			return other != null && other.id == id && other.network_type.Equals(network_type);
		}

		public override int GetHashCode()
		{
			return (id ?? "").GetHashCode() ^ network_type.id;
		}
	}
}
