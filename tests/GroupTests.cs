/*
 * Drives group, friend, ads and starter-pack flows end to end. The group and purchase tests log in
 * through TestGame and use extra Other clients on the reception port to act as more accounts. They
 * push the in-process server with its console commands and wait on replies and UI fades with
 * RunUntil. The ads test skips login and steers AdsManager through a temporary config file named
 * by an environment variable, which a finally block removes.
 */
using System;
using System.IO;
using MMO.Common.NetData;
using MMO.Common.Operations;
using UI;
using UI.Group;
using UI.Social;
using UI.Social.Friends;
using UnityEngine;
using UnityEngine.Advertisements;
using Utils;
using Xunit;
using static Tests.TestGame;

namespace Tests
{
    public class GroupTests
    {
        [Fact]
        public void AcceptedInvitationMakesAGroupWithReadyToggleAndExit()
        {
            var screen = Login();
            int iLeader;
            // Each Reception call logs a fresh account in; its id comes back through the out
            // parameter and feeds both the console commands and the expected "Player" + id names.
            var leader = Other.Reception(out iLeader);
            int iSecond;
            var second = Other.Reception(out iSecond);
            // The leader invites the second account first, and the second accepts by calling the
            // operation directly, so the group already has two members before the local player is
            // invited.
            GameServer.Command("invite " + iLeader + " " + iSecond);
            second.Call<OperationResult>("Cl2Rc_AddToGroupSuccess", new Cl2Rc_AccountData { m_accId = iLeader });
            // Only this invitation targets the logged-in client, which should raise the
            // GroupRequestMessageBox found next.
            GameServer.Command("invite " + iLeader + " " + Rc.AccountId);
            var box = Find<GroupRequestMessageBox>();
            // The box fades in, so the test waits for full alpha and interactability before
            // reading its label and pressing OK.
            RunUntil(() => box.m_canvasGroup.alpha == 1.0f && box.m_canvasGroup.interactable);
            Assert.Equal("Player" + iLeader, box.m_frienName.text);

            box.OnPressOk();
            var dlg = Find<GroupDlg>();
            RunUntil(() => Rc.Group != null && dlg.m_canvasGroup.alpha == 1.0f);
            // Slots follow join order: leader in 0, the second account in 1 and the local player
            // in 2, leaving slot 3 showing its free marker.
            Assert.Equal("Player" + iLeader, dlg.m_arSlots[0].m_name.text);
            Assert.Equal("Player" + iSecond, dlg.m_arSlots[1].m_name.text);
            Assert.Equal(Rc.UserName, dlg.m_arSlots[2].m_name.text);
            Assert.True(dlg.m_arSlots[3].m_stateFree.gameObject.activeSelf);

            // As a member rather than leader, pressing deathmatch and then ready only marks slot 2
            // ready; the scene is expected to stay on MechAngar.
            screen.OnPressStartDeathmatch();
            screen.OnPressStartReady();
            RunUntil(() => Rc.Group.Members[2].ready);
            Assert.True(dlg.m_arSlots[2].m_stateReady.gameObject.activeSelf);
            Assert.Equal("MechAngar", Application.loadedLevelName);

            dlg.OnPressExitGroup();
            RunUntil(() => Rc.Group == null && dlg.m_canvasGroup.alpha == 0.0f);
            // Start only disconnects the game's own clients, so the extra peers are closed here.
            leader.Disconnect();
            second.Disconnect();
        }

        [Fact]
        public void LeaderStartsTheBattleOnceAMemberIsReady()
        {
            var screen = Login();
            int iMember;
            var member = Other.Reception(out iMember);
            // Here the local account is the inviter, so it leads and the member sits at index 1.
            GameServer.Command("invite " + Rc.AccountId + " " + iMember);
            member.Call<OperationResult>("Cl2Rc_AddToGroupSuccess", new Cl2Rc_AccountData { m_accId = Rc.AccountId });
            RunUntil(() => Rc.Group != null);

            // With no member ready, the leader's start press must not leave MechAngar; half a
            // second is run so a scene change would have had time to show.
            screen.OnPressStartDeathmatch();
            Engine.Run(0.5f);
            Assert.Equal("MechAngar", Application.loadedLevelName);

            member.Call<OperationResult>("Cl2Rc_GroupAction", new Cl2Rc_GroupActionData { m_action = EGroupAction.ADD_MEMBER_STATE_READ });
            RunUntil(() => Rc.Group.Members[1].ready);
            screen.OnPressStartDeathmatch();
            // Once the member is ready, the same press must load the Lobby scene.
            RunUntil(() => Application.loadedLevelName == "Lobby");
            member.Disconnect();
        }

        [Fact]
        public void AddFriendHidesTheButtonForAWhile()
        {
            var screen = Login();
            int iFriend;
            // Only the account id is needed, so that client disconnects at once.
            Other.Reception(out iFriend).Disconnect();
            var dlg = screen.m_social.GetComponent<UserInfoDlg>();
            screen.OnPressShowSocialBtn();
            dlg.Id = iFriend;
            dlg.OnPressAddToFriend();
            Assert.False(dlg.m_buttonAddFriend.gameObject.activeSelf);
            // The button is hidden right after the request and must come back within 7 seconds
            // rather than the default 15.
            RunUntil(() => dlg.m_buttonAddFriend.gameObject.activeSelf, 7);
        }
    }

    public class AdsTests
    {
        [Fact]
        public void AdsShowOnlyWhatIsReadyInTheConfiguredMode()
        {
            // A new empty config file is pointed to by TRUEAPI_CONFIG, and PlayerPrefs are cleared
            // so no stored ad state carries over.
            string config = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("TRUEAPI_CONFIG", config);
            PlayerPrefs.DeleteAll();
            try
            {
                Assert.False(AdsManager.Instance.IsHaveRewarded());
                Advertisement.SetReady("rewardedVideo", true);
                // Rewarded video is ready, but with the rewarded mode set to 3 none is offered;
                // mode 0 then allows it.
                File.WriteAllText(config, "ads.rewarded.mode=3\n");
                Assert.False(AdsManager.Instance.IsHaveRewarded());
                File.WriteAllText(config, "ads.rewarded.mode=0\n");
                Assert.True(AdsManager.Instance.IsHaveRewarded());
                bool bRewarded = false;
                // The callback has run by the time ShowRewardedVideo returns, and the ad is used
                // up, so IsHaveRewarded turns false again.
                AdsManager.Instance.ShowRewardedVideo(() => bRewarded = true);
                Assert.True(bRewarded);
                Assert.False(AdsManager.Instance.IsHaveRewarded());

                GoogleMobileAd.IsInterstitialReady = true;
                Advertisement.SetReady("video", true);
                // With after-game mode 0, Show uses the interstitial and leaves the "video"
                // placement ready; with mode 1 it uses "video" instead.
                File.WriteAllText(config, "ads.after.game.mode=0\n");
                AdsManager.Instance.Show();
                Assert.False(GoogleMobileAd.IsInterstitialReady);
                Assert.True(Advertisement.IsReady("video"));
                File.WriteAllText(config, "ads.after.game.mode=1\n");
                AdsManager.Instance.Show();
                Assert.False(Advertisement.IsReady("video"));
            }
            finally
            {
                // Cleared and deleted in finally so a failing assert doesn't leave later tests
                // reading this file.
                Environment.SetEnvironmentVariable("TRUEAPI_CONFIG", null);
                File.Delete(config);
            }
        }

        [Fact]
        public void PaidStarterPackIsConfirmedByTheServer()
        {
            var screen = Login();
            var starter = Find<StarterPackBanner>();
            // The store is marked as already paid for the starter pack; the purchase must then end
            // with vehicle 1 selected, the banner hidden, 1500 golds, no pending purchases and VIP
            // status.
            AppStore.Store.SetPaid(IAP.Instance.STARTER_PACK);
            starter.OnPressBuy();
            RunUntil(() => screen.SelectedVehicle == 1);
            Assert.Equal(0.0f, starter.m_canvasGroup.alpha);
            Assert.Equal(1500, Rc.Golds);
            Assert.Empty(AppStore.Store.PendingPurchases);
            Assert.True(IAP.IsVipUser());
        }
    }
}
