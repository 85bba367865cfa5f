// The scenes of the game as the Unity editor would have laid them out: each builder places the project's
// components and fills their fields (SceneEditor), sets what starts hidden and wires button events.
using Core;
using EntryPoint;
using LevelObjects;
using UI;
using UI.Clan;
using UI.Group;
using UI.Social;
using UI.Social.Friends;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Builds each scene's objects in code. A builder is registered under a scene name through
    /// Engine.RegisterScene and creates that scene's objects from scratch.
    /// </summary>
    public static class Scenes
    {
        public const string BattleLevel = "Level1";

        public static void Register()
        {
            Engine.RegisterScene("Start", BuildStart);
            Engine.RegisterScene("MechAngar", BuildMechAngar);
            Engine.RegisterScene("Lobby", BuildLobby);
            Engine.RegisterScene(BattleLevel, BuildBattle);
        }

        static Camera MainCamera()
        {
            // The "MainCamera" tag is what Camera.main looks up, so every builder adds one tagged
            // camera.
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.gameObject.tag = "MainCamera";
            return camera;
        }

        /// <summary>
        /// Creates iCount components under parent, named by index. For example,
        /// Many&lt;GroupSlot&gt;("Slot", 4, ...) yields Slot0 to Slot3.
        /// </summary>
        static T[] Many<T>(string strName, int iCount, Transform parent) where T : Component
        {
            var items = new T[iCount];
            for (int i = 0; i < iCount; ++i)
                items[i] = SceneEditor.Create<T>(strName + i, parent);
            return items;
        }

        static void Hide(params Component[] components)
        {
            // Deactivates the whole GameObject rather than the component, so children are hidden
            // too.
            foreach (var c in components)
                c.gameObject.SetActive(false);
        }

        static void BuildStart()
        {
            MainCamera();
            new GameObject("AppEntry").AddComponent<AppEntry>();
            SceneEditor.Create<StartScreen>("StartScreen");
        }

        static void BuildMechAngar()
        {
            MainCamera();
            var screen = SceneEditor.Create<SelectCharacterScreen>("SelectCharacterScreen");
            // The garage page reference is pointed at the garage object's own transform.
            screen.m_garagePage = screen.m_garage.transform;
            var clans = new GameObject("TopClans").AddComponent<TopClansView>();
            // Passing false keeps the view's local transform when it is reparented under the clans
            // dialog.
            clans.transform.SetParent(screen.m_clansDlg, false);
            // The list item is made inside an Engine.Assets() scope, the same scope ObjectsFactory
            // wraps around its prefabs.
            using (Engine.Assets())
            {
                clans.m_listItem = SceneEditor.Create<TopClansViewItem>("ClanItem");
                clans.m_listItem.gameObject.AddComponent<Image>();
            }
            // The dialog is added and filled on the social object, which the Hide call below then
            // deactivates along with it.
            screen.m_social.gameObject.AddComponent<UserInfoDlg>();
            SceneEditor.Fill(screen.m_social.GetComponent<UserInfoDlg>());
            // All of these panels and dialogs start the scene inactive.
            Hide(screen.m_garage, screen.m_arsenal, screen.m_castomizePage, screen.m_buyWeaponsPage, screen.m_socialDlg,
                screen.m_rateUsDlg, screen.m_customGameDlg, screen.m_clansDlg, screen.m_changeNameDlg, screen.m_social,
                screen.m_serverQuestionDlg);
            var options = screen.m_optionsDlgPref;
            using (Engine.Assets())
            {
                var selector = SceneEditor.Create<ControlSelector>("ControlSelector", options);
                selector.m_arButtons = Many<Button>("Controls", 2, selector.transform);
            }

            // Two gold views are built, one per currency flag: "Golds" with m_bIsMoney false and
            // "Money" with true. Each has a Text on the same object and is filled after the flag
            // is set.
            foreach (bool bMoney in new[] { false, true })
            {
                var gold = new GameObject(bMoney ? "Money" : "Golds");
                gold.AddComponent<Text>();
                var view = gold.AddComponent<GoldView>();
                view.m_bIsMoney = bMoney;
                SceneEditor.Fill(view);
            }

            var group = SceneEditor.Create<GroupDlg>("GroupDlg");
            // Creates four group slots, then five top-five rows and three own-position rows under
            // the top-players view.
            group.m_arSlots = Many<GroupSlot>("Slot", 4, group.transform);
            SceneEditor.Create<GroupRequestMessageBox>("GroupRequest");

            var top = SceneEditor.Create<TopPlayerView>("TopPlayers");
            top.m_itemsTop5 = Many<TopPlayerViewItem>("Top", 5, top.transform);
            top.m_itemsMyPos = Many<TopPlayerViewItem>("MyPos", 3, top.transform);

            // One banner per sale pack type, named from the enum value, for example
            // "STARTERPackBanner".
            foreach (var type in new[] { MMO.Common.ESalePackType.STARTER, MMO.Common.ESalePackType.FREEDOM })
            {
                var go = new GameObject(type + "PackBanner");
                var banner = go.AddComponent<StarterPackBanner>();
                banner.m_packType = type;
                SceneEditor.Fill(banner);
            }

            var promo = SceneEditor.Create<PromoBannersManager>("PromoBanners");
            // Both promo banners are parented under m_bg and given tank ids 3 and 4. Hiding m_bg
            // afterwards also hides both banners.
            promo.m_banners = Many<PromoBanner>("Banner", 2, promo.m_bg);
            promo.m_banners[0].m_tankId = 3;
            promo.m_banners[1].m_tankId = 4;
            Hide(promo.m_bg);

            var thimble = SceneEditor.Create<Thimble>("Thimble");
            // onClick gets a fresh event before its listener is added. That listener is the
            // screen's social-button handler.
            thimble.onClick = new UnityEngine.Events.UnityEvent();
            thimble.onClick.AddListener(screen.OnPressShowSocialBtn);
        }

        static void BuildLobby()
        {
            MainCamera();
            SceneEditor.Create<Lobby>("Lobby");
        }

        static void BuildBattle()
        {
            MainCamera();
            // The ground box is 500 by 500 and 1 high, centred at y -0.5, so its top face lies at
            // y 0.
            var ground = new GameObject("Ground").AddComponent<BoxCollider>();
            ground.size = new Vector3(500.0f, 1.0f, 500.0f);
            ground.center = new Vector3(0.0f, -0.5f, 0.0f);

            new GameObject("GameRules").AddComponent<GameRules>();
            new GameObject("EnterToWorldListener").AddComponent<EnterToWorldListener>();
            SceneEditor.Create<TeamListDlg>("TeamList");
            SceneEditor.Create<LocalPlayerHpBar>("HpBar");
            SceneEditor.Create<KillList>("KillList");
            foreach (var name in new[] { "move", "attack", "jump", "sprint" })
                new GameObject("Joystick_" + name).AddComponent<Utils.Joystick.Joystick>().m_name = name;
            for (int i = 0; i < 2; ++i)
                new GameObject("ControlsPanel" + i).AddComponent<ControlsPanel>().m_iId = i;

            var lighting = new GameObject("LightingArea").AddComponent<LightingArea>();
            lighting.m_fRadius = 20.0f;
            lighting.m_fChangeTime = 1.0f;
            lighting.m_color = new Color(0.2f, 0.2f, 0.6f);
            lighting.transform.position = new Vector3(0.0f, 0.0f, 40.0f);

            var hideZone = new GameObject("RadarHideZone");
            hideZone.AddComponent<BoxCollider>().size = new Vector3(10.0f, 5.0f, 10.0f);
            hideZone.AddComponent<EnamyRadarHideZone>();
            hideZone.transform.position = new Vector3(-20.0f, 0.0f, 0.0f);
            var radar = new GameObject("RadarView");
            radar.AddComponent<MeshRenderer>();
            radar.AddComponent<EnamyRadarView>();

            // The weapon pickup is cloned from the factory prefab at (10, 0, 10), so
            // Factory.Instance must be available when this scene is built. Its box is then set to
            // 4 units on each side.
            var pickUp = Object.Instantiate(Factory.Instance.m_weaponInLevelView, new Vector3(10.0f, 0.0f, 10.0f), Quaternion.identity);
            pickUp.GetComponent<BoxCollider>().size = new Vector3(4.0f, 4.0f, 4.0f);

            // The tactics camera starts disabled, so only the main camera renders at first.
            var tactics = new GameObject("TacticsCamera").AddComponent<Camera>();
            tactics.enabled = false;
            tactics.gameObject.AddComponent<TacticsCameraSwitcher>();
            SceneEditor.Fill(tactics.gameObject.AddComponent<CameraQualityCheck>());
        }
    }
}
