/*
 * Exercises the menu scenes end to end: login and token reuse, server refusals, the garage, page
 * and dialog switching, leaderboards, server questions and banners. Most tests log in through
 * TestGame.Login, call the screens' button handlers directly and wait on Rc state or UI values
 * with RunUntil. The server's console commands both set up state (ask) and read it back (accounts,
 * answers). The garage steps depend on one another, since each purchase changes the golds and
 * selection that the next step checks.
 */
using System.IO;
using System.Linq;
using Core;
using LevelObjects;
using MMO.Common.NetData;
using MMO.Common.Operations;
using UI;
using UI.Clan;
using UI.Garage;
using UI.Group;
using UI.Social;
using UI.Social.Friends;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.TestGame;

namespace Tests
{
    public class StartScreenTests
    {
        [Fact]
        public void LoginShowsNameAndTheSavedTokenKeepsTheAccount()
        {
            var screen = Login();
            int iAccountId = Rc.AccountId;
            Assert.Equal(Rc.UserName, screen.m_playerName.text);
            Assert.StartsWith("Player", Rc.UserName);

            PlayerPrefs.Reload();
            // Login(false) keeps LocalStorage's access token instead of clearing it, so the same
            // account id must come back.
            Login(false);
            Assert.Equal(iAccountId, Rc.AccountId);
        }

        [Fact]
        public void ServerMessageWrongVersionAndNoRouter()
        {
            // The shared server is disposed so it can be restarted with a protocol id one above
            // the client's and a status message.
            GameServer.Dispose();
            try
            {
                // The refused login keeps the start screen up, so the message is seen whichever answer comes first.
                StartServer(MMO.Common.Operations.Login.PROTOCOL_ID + 1, "Servers work fine");
                Start(() => Find<StartScreen>().m_versionErrorDlg.gameObject.activeSelf && Find<StartScreen>().m_serverWorksText.text == "Servers work fine");
                GameServer.Dispose();
                // With no server at all, the start screen must show the connection-error dialog
                // and stay on the Start scene.
                Start(() => Find<StartScreen>().m_wifiErrorDlg.gameObject.activeSelf);
                Assert.Equal("Start", Application.loadedLevelName);
            }
            finally
            {
                // The finally block restarts a default server so later tests still have one;
                // StartServer reuses the stored ports.
                GameServer.Dispose();
                StartServer();
            }
        }
    }

    public class GarageTests
    {
        [Fact]
        public void BrowseBuyAndSelectWithLevelAndPriceRules()
        {
            var screen = Login();
            screen.OnOpenGarage();
            var garage = screen.m_garage;
            // The garage object is activated by hand and given 0.2 seconds before the first Next.
            garage.gameObject.SetActive(true);
            Engine.Run(0.2f);

            garage.OnPressNext(); // Starter: 120 money, the account has 20
            Engine.Run(0.2f);
            Assert.True(garage.m_buyButton.gameObject.activeSelf);
            Assert.True(garage.m_buyPriceHardIcon.gameObject.activeSelf);
            // Buying what the account can't afford must open the buy-money dialog, found by its
            // clone name.
            garage.OnPressBuyVehicle();
            Assert.NotNull(Child<Transform>(screen, "buyMoneyDlgPref(Clone)"));

            garage.OnPressNext(); // Hunter: 800 golds of 1000
            Engine.Run(0.2f);
            Assert.Equal("800", garage.m_buyPrice.text);
            Assert.Equal("-600", garage.m_tankRoleParams.m_rpHpValueAdd.text);
            garage.OnPressBuyVehicle();
            // Hunter costs 800 of 1000 golds: the purchase selects vehicle 2 and leaves 200, and
            // the gold view counts down to "200" showing "-800" as its change.
            RunUntil(() => screen.SelectedVehicle == 2);
            Assert.Equal(200, Rc.Golds);
            var gold = Find<GoldView>();
            RunUntil(() => gold.GetComponent<Text>().text == "200");
            Assert.Equal("-800", gold.m_addAnim.text);

            garage.OnPressNext(); // Titan needs level 3
            Engine.Run(0.2f);
            Assert.True(garage.m_requiredLevelPanel.gameObject.activeSelf);
            Assert.Equal("3", garage.m_requiredLevelText.text);
            // After leaving and reopening, the Titan model must still be on the pivot, so the
            // garage keeps the last browsed tank.
            screen.OnPressBack();
            screen.OnPressGarage();
            Engine.Run(0.2f);
            Assert.NotNull(Child<Transform>(screen.m_tankPivot, "Tank3(Clone)"));
            // The server's accounts listing must hold this account's id and name, then 200 and 20,
            // matching the golds and money above, and the rest exactly as written.
            Assert.Contains(Rc.AccountId + " " + Rc.UserName + " 200 20 0 0,2", GameServer.Command("accounts"));
        }

        [Fact]
        public void TankParamsCompareWithTheSelectedTank()
        {
            var view = new GameObject("Params").AddComponent<TankRoleParamsView>();
            SceneEditor.Fill(view);
            // Vehicle 3 must show 4000 HP, 2500 more than vehicle 0, and 20 less speed; the HP
            // fill is checked to three decimals at 0.8.
            view.CurrVehicle = StaticDb.Instance.vehicle[3];
            view.DiffVehicle = StaticDb.Instance.vehicle[0];
            view.UpdateView();
            Assert.Equal("4000", view.m_rpHpValue.text);
            Assert.Equal("+2500", view.m_rpHpValueAdd.text);
            Assert.Equal("-20", view.m_rpSpeedValueAdd.text);
            Assert.True(view.m_bonusView.gameObject.activeSelf);
            Assert.Equal(0.8f, view.m_rpHpFill.fillAmount, 3);
        }

        [Fact]
        public void VehicleListElementAndItem()
        {
            Login();
            var element = SceneEditor.Create<VehicleListElement>("Element", new GameObject("List").transform);
            element.Init(StaticDb.Instance.vehicle[0], null);
            Assert.True(element.IsActive);
            element.SetSelected(true);
            // After a second of frames the selected element's tank model must be scaled above 100
            // on x.
            Engine.Run(1.0f, false);
            Assert.True(element.GetComponentInChildren<TankView>().transform.localScale.x > 100);

            var item = new GameObject("Item").AddComponent<VehileListItem>();
            // Id 4 must resolve to the "Ghost" record and not be active for the freshly logged-in
            // account.
            item.m_iDbVhicleId = 4;
            Assert.False(item.IsActive);
            Assert.Equal("Ghost", item.Record.name.Value);
        }
    }

    public class ScreenTests
    {
        [Fact]
        public void PagesAndDialogsOpenAndClose()
        {
            var screen = Login();
            // Each handler is called directly and its effect checked right away, with no frames
            // run.
            screen.OnOpenGarage();
            Assert.False(screen.m_mainPage.gameObject.activeSelf);
            screen.OnPressBack();
            Assert.True(screen.m_mainPage.gameObject.activeSelf);
            Assert.False(screen.m_garagePage.gameObject.activeSelf);
            screen.OnOpenCastomize();
            Assert.True(screen.m_castomizePage.gameObject.activeSelf);
            screen.OnPressArsenal();
            Assert.True(screen.m_arsenal.gameObject.activeSelf);
            screen.OnOpenChangeNameDlg();
            screen.OnCloseChangeNameDlg();
            Assert.False(screen.m_changeNameDlg.gameObject.activeSelf);

            screen.OnShowOptionsDlg();
            var selector = Find<ControlSelector>();
            // Selecting scheme 1 both saves it under GameSettings.PlayerPrefs_ControlId and moves
            // the highlight onto button 1.
            selector.OnSelect(1);
            Assert.Equal(1, PlayerPrefs.GetInt(GameSettings.PlayerPrefs_ControlId));
            Assert.Equal(selector.m_arButtons[1].transform.position, selector.m_selector.position);

            screen.OnPressShowBuyGoldsDlg();
            Find<BuyCoinsDlg>().OnPressClose();
            // Find skips inactive objects, so null holds whether the closed dialog is destroyed or
            // only hidden; 0.1 seconds is run first.
            Engine.Run(0.1f);
            Assert.Null(Find<BuyCoinsDlg>());

            Find<Thimble>().OnMouseDown();
            Assert.True(screen.m_social.gameObject.activeSelf);
            screen.m_social.OnPressExit();
            Assert.False(screen.m_social.gameObject.activeSelf);

            screen.OnPressShowAchievements();
            // No game service is connected in tests, and the "rateus" pref is expected to be 1 by
            // this point.
            Assert.False(SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.IsConnected);
            Assert.Equal(1, PlayerPrefs.GetInt("rateus"));
        }

        [Fact]
        public void TopClansAndTopPlayers()
        {
            var screen = Login();
            screen.OnPressOpenClansDlg();
            // Waits for more than one child so at least two rows exist; the rows must run from
            // highest respect down.
            RunUntil(() => Find<TopClansView>().transform.childCount > 1);
            var clans = Find<TopClansView>().GetComponentsInChildren<TopClansViewItem>();
            Assert.Equal("1", clans[0].m_position.text);
            Assert.True(int.Parse(clans[0].m_respect.text) >= int.Parse(clans[1].m_respect.text));

            var top = Find<TopPlayerView>();
            // The top-players data must already be loaded, with the player's own entry at a
            // positive position.
            Assert.True(Rc.Top5Info.Inited);
            Assert.Equal(Rc.UserName, Rc.Top5Info.MyPos.name);
            Assert.True(Rc.Top5Info.MyPos.pos > 0);
            RunUntil(() => top.m_content.alpha >= 1.0f);
        }

        [Fact]
        public void QuestionTasksAreAnsweredInTurn()
        {
            Login();
            GameServer.Command("ask " + Rc.AccountId + " First?");
            GameServer.Command("ask " + Rc.AccountId + " Second?");
            var dlg = Find<SelectCharacterScreen>().m_serverQuestionDlg;
            // The wait ends only when the first question shows and Rc holds exactly one task.
            RunUntil(() => dlg.gameObject.activeSelf && dlg.m_message.text == "First?" && Rc.Tasks.Count == 1);

            // Logging in again on the same account must bring the unanswered first question back;
            // OK answers it and shows the second, Cancel answers that one and hides the dialog.
            dlg = Login(false).m_serverQuestionDlg;
            Assert.True(dlg.gameObject.activeSelf);
            Assert.Equal("First?", dlg.m_message.text);
            dlg.OnPressOk();
            Assert.Equal("Second?", dlg.m_message.text);
            dlg.OnPressCancel();
            Assert.False(dlg.gameObject.activeSelf);
            // The answers are read back from the server: the second is recorded as no, and the
            // first as yes on a line starting with the account id.
            RunUntil(() => GameServer.Command("answers").Contains(" no Second?"));
            Assert.Matches(Rc.AccountId + " \\S+ yes First\\?", GameServer.Command("answers"));
        }

        [Fact]
        public void PackBannersAndPromoBanners()
        {
            var screen = Login();
            var starter = Find<StarterPackBanner>();
            Assert.Equal("$1.99", starter.m_price.text);
            Assert.Equal(1.0f, starter.m_canvasGroup.alpha);
            // The countdown must read 24:00:00 or sit a few seconds below it, which leaves room
            // for the time login takes.
            Assert.Matches("^(24:00:00|23:59:\\d\\d)$", starter.m_time.text);
            // Without a paid store state, buying leaves golds at 1000 and adds no vehicle 1.
            starter.OnPressBuy();
            Engine.Run(0.5f);
            Assert.Equal(1000, Rc.Golds);
            Assert.DoesNotContain(Rc.Items, i => i.vehicle_id == 1);

            var promo = Find<PromoBannersManager>();
            Assert.True(promo.m_bg.gameObject.activeSelf);
            Assert.True(promo.m_banners[0].gameObject.activeSelf);
            // The first promo banner must open the garage on the level-3 Titan.
            promo.m_banners[0].OnPressShow();
            Engine.Run(0.2f);
            Assert.True(screen.m_garagePage.gameObject.activeSelf);
            Assert.Equal("3", screen.m_garage.m_requiredLevelText.text);
            Assert.NotNull(Child<Transform>(screen.m_tankPivot, "Tank3(Clone)"));
        }

        [Fact]
        public void Time2StrFormatsHoursMinutesSeconds()
        {
            var banner = new GameObject().AddComponent<StarterPackBanner>();
            // Hours appear only when non-zero: 3725 seconds is 1 h 2 min 5 s, giving "1:02:05",
            // while 65 gives "1:05" and 5 gives "0:05".
            Assert.Equal("1:02:05", banner.Time2Str(3725));
            Assert.Equal("1:05", banner.Time2Str(65));
            Assert.Equal("0:05", banner.Time2Str(5));
            Assert.Equal("10:00:00", banner.Time2Str(36000));
        }
    }
}
