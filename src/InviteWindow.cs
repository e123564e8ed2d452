/*
 * Lists friends the player can invite. If the social provider can list invitable friends directly,
 * that list is shown. Otherwise the app-friends list is requested; when it arrives, the full
 * friends list is requested and filtered down to friends not already using the app. Each handler
 * removes itself on its first call, so every UpdateList yields one fill per response.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CyroNor.Social;

public class InviteWindow : MonoBehaviour
{
    public Transform container;
    public InviteWindowItemsList itemsList;

    public void Show()
    {
        gameObject.SetActive(true);
        UpdateList();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void UpdateList()
    {
        if (SocialNetwork.Provider is ISocNetInvitableFriendsRequester)
        {
            SocialNetwork.InvitableFriendsEvent += OnInvitableFriends;
            (SocialNetwork.Provider as ISocNetInvitableFriendsRequester).RequestInvitabeFriends();
        }
        else
        {
            // Declared as null first so the lambda can refer to itself when it unsubscribes.
            SocialNetwork.SocialProfilesEventHandler app_friends_handler = null;

            app_friends_handler = (app_friends_profiles) =>
            {
                SocialNetwork.ApplicationFriendsEvent -= app_friends_handler;

                SocialNetwork.SocialProfilesEventHandler friends_handler = null;
                friends_handler = (frinds_profiles) =>
                {
                    SocialNetwork.FriendsEvent -= friends_handler;

                    List<SocialUserProfile> search_profiles = new List<SocialUserProfile>(frinds_profiles.Count);
                    foreach (var profile in frinds_profiles)
                    {
                        // Contains relies on SocialUserProfile equality, so the filter depends on
                        // how profiles compare.
                        if (!app_friends_profiles.Contains(profile))
                            search_profiles.Add(profile);
                    }
                    FillList(search_profiles);
                };

                SocialNetwork.FriendsEvent += friends_handler;
                SocialNetwork.RequestFriends();
            };

            SocialNetwork.ApplicationFriendsEvent += app_friends_handler;
        }

        // Runs in both branches; in the else branch it starts the handler chain above.
        SocialNetwork.RequestAppFriends();
    }

    private void OnInvitableFriends(List<SocialUserProfile> profiles)
    {
        SocialNetwork.InvitableFriendsEvent -= OnInvitableFriends;
        FillList(profiles);
    }

    private void FillList(List<SocialUserProfile> profiles)
    {
        itemsList.SetItems(profiles);
        // An already active list is rebuilt through Reinit; an inactive one is only activated.
        if (itemsList.gameObject.activeSelf)
            itemsList.Reinit();
        else
            itemsList.gameObject.SetActive(true);
    }
}
