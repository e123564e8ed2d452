/*
 * Renders one row of a pooled, scrolling invite list. Setup picks the row's entry from the shared
 * list by index, and SetData fills in the avatar and name and sets the button state. The invite
 * handler sends an invite through the social network and marks the shared entry as sent, so a
 * recycled row shows the sent state again.
 */
using UnityEngine;
using CyroNor.Utils;
using CyroNor.Social;

public class InviteWindowItem : PooledScrollRectElement<InviteWindowItemData>
{
	public ImageWithPreloader imageAvatar;
	public UnityEngine.UI.Text labelName;
	public LocalizableText labelInvite;

	private InviteWindowItemData mData;
	private Transform mTransform;

	public new Transform transform
	{
		get
		{
			if (mTransform == null)
			{
				mTransform = base.transform;
			}
			return mTransform;
		}
	}
	public void SetData(InviteWindowItemData data)
	{
		// Skips repeated work when a pooled row is set up again with the same entry; the
		// comparison is by reference, not by content.
		if (mData == data)
			return;

		mData = data;
		SetSent(data.sent);
		AvatarLoader.LoadAvatar(imageAvatar, mData.profile);
		labelName.text = mData.profile.GetTwoLineName();
	}
	
	private void SetSent(bool sent)
	{
		GetComponent<UnityEngine.UI.Button>().interactable = !sent;
		if (labelInvite != null)
		{
			labelInvite.SetValue(sent ? "BTN_INVITE_SENT" : "BTN_INVITE");
		}
	}

	public void OnBtnInvitePressed()
	{
		if (mData.profile != null)
		{
			if (SocialNetwork.NetworkType.Equals(SocialNetwork.ESocialNetwork.VK))
			{
				(SocialNetwork.Provider as VKProvider).Invite(LocaleManager.GetString("INVITE_MESSAGE_TEXT"), mData.profile.id);
			}
			else
			{
				SocialNetwork.ShowInviteWindow(LocaleManager.GetString("INVITE_MESSAGE_TEXT"));
			}

			// The entry itself is updated so the sent state survives when this row is recycled and
			// later rebuilt from the list.
			mData.sent = true;
			SetSent(true);
		}
	}
	public override void Setup(int placement, System.Collections.Generic.List<InviteWindowItemData> list)
	{
		SetData(list[placement]);
	}
}

public class InviteWindowItemData
{
	public SocialUserProfile profile;
	public bool sent;

	public InviteWindowItemData(SocialUserProfile profile, bool sent)
	{
		this.profile = profile;
		this.sent = sent;
	}
}
