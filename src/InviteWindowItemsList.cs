/*
 * Builds the scroll list's data from social profiles, wrapping each one as a not-yet-invited entry
 * and replacing the list held by the pooled scroll base.
 */
using System.Collections.Generic;
using CyroNor.Social;

public class InviteWindowItemsList : PooledScrollRect<InviteWindowItemData, InviteWindowItem>
{
	public void SetItems(List<SocialUserProfile> profiles)
	{
		List<InviteWindowItemData> list = new List<InviteWindowItemData>(profiles.Count);
		foreach (var profile in profiles)
		{
			list.Add(new InviteWindowItemData(profile, false));
		}
		_scrollListData = list;
	}
}
