/*
 * End-to-end xUnit tests of the game client, built on the static helpers of TestGame. Each test
 * logs in, starts a deathmatch or enters a battle, and steps the engine until a condition holds.
 * It then checks scene names, spawned objects, UI texts and item properties. LobbyTests follow the
 * match request from the garage through the Lobby scene, including a cancel and a failed
 * connection. BattleTests cover movement, the parachute spawn, both weapon kinds, other clients
 * shown as ForeignPlayer objects, and the bot's attacks. Extra clients come from Other.Game, are
 * passed to RunUntil while their Events are awaited, and are disconnected before the test ends.
 */
using System.Linq;
using Core;
using LevelObjects;
using MMO.Client.Unity.Weapon;
using MMO.Common;
using MMO.Common.NetData;
using UI;
using UnityEngine;
using Xunit;
using static Tests.TestGame;

namespace Tests
{
    public class LobbyTests
    {
        [Fact]
        public void MatchRequestLoadsTheLevelAndSpawnsBothSides()
        {
            Login().OnPressStartDeathmatch();
            // These waits come in order: first the Lobby scene, then a list of exactly two game
            // servers that all have a measured ping (not negative), then a non-empty find-game
            // timer.
            RunUntil(() => Application.loadedLevelName == "Lobby");
            RunUntil(() => Rc.GameServers.Count == 2 && Rc.GameServers.All(s => s.ping >= 0));
            RunUntil(() => Find<Lobby>().m_findGameTimer.text != "");
            // The pattern accepts only times under ten seconds, such as "00:03"; "00:12" would
            // fail.
            Assert.Matches("^00:0\\d$", Find<Lobby>().m_findGameTimer.text);

            // Spawning in Level1 gets a longer limit of 20, and the wait ends only when the local
            // Player is Live rather than merely created.
            RunUntil(() => Find<Player>() != null && Find<Player>().State == EItemStates.Live, 20);
            var player = Find<Player>();
            Assert.Equal("Level1", Application.loadedLevelName);
            Assert.Same(player, Game.Instance.Rules.LocalPlayer);
            Assert.Equal(1.0f, Find<LocalPlayerHpBar>().m_progress.fillAmount);
            Assert.NotNull(player.View);
            // Slot 3 must be the active weapon and slot 4 must be filled; the bot, in turn, needs
            // a weapon controller in slot 3.
            Assert.Same(player.Weapons[3], player.ActiveWeapon);
            Assert.NotNull(player.Weapons[4]);

            var bot = Find<ForeignPlayer>();
            Assert.True(bot.Item.IsServerAiUser);
            Assert.NotNull(bot.View);
            Assert.NotNull(bot.WeaponControllers[3]);

            var names = Find<TeamListDlg>().m_myTeamList.GetComponentsInChildren<InGameTeamListElement>().Select(e => e.m_name.text);
            // The own team list must hold the local user's name and nothing else.
            Assert.Equal(new[] { Rc.UserName }, names);

            // Shown again while it still fades out: it ends fully shown.
            var dlg = Find<TeamListDlg>();
            // Hiding the dialogue and showing it again after 0.1 seconds lands in the middle of
            // the fade; after 1.5 more seconds it must be active with alpha exactly 1.
            dlg.Show(false);
            Engine.Run(0.1f);
            dlg.Show(true);
            Engine.Run(1.5f);
            Assert.True(dlg.gameObject.activeSelf);
            Assert.Equal(1.0f, dlg.m_group.alpha);
        }

        [Fact]
        public void CancelGoesBackToTheGarageAndNoLevelLoads()
        {
            Login().OnPressStartDeathmatch();
            RunUntil(() => Application.loadedLevelName == "Lobby");
            // The test cancels once the Lobby is loaded and then gives the engine 5 seconds; by
            // then the scene must be MechAngar, not Level1.
            Find<Lobby>().OnCancelRequest();
            Engine.Run(5.0f);
            Assert.Equal("MechAngar", Application.loadedLevelName);
        }

        [Fact]
        public void FailedConnectionGoesBackToStart()
        {
            Login();
            // Here the Lobby scene is loaded directly instead of through a match request. The game
            // then points at port 1 on the loopback address, where the connection is expected to
            // fail, and should fall back to the Start scene.
            Application.LoadLevel("Lobby");
            Engine.Run(0.1f);
            Game.Instance.Init(new GameSettings { ServerAddress = "127.0.0.1:1" });
            RunUntil(() => Application.loadedLevelName == "Start");
        }
    }

    public class BattleTests
    {
        /// <summary>
        /// Places the player 10 units behind the target along -z and turns it to face the target.
        /// The y part of the direction is dropped, so the rotation stays level. For example, a
        /// target at (0,0,0) puts the player at (0,0,-10), the direction is (0,0,10), and the yaw
        /// becomes 0.
        /// </summary>
        static void Aim(Player player, Component target)
        {
            player.transform.position = target.transform.position + new Vector3(0.0f, 0.0f, -10.0f);
            var vDir = target.transform.position - player.transform.position;
            player.transform.rotation = Quaternion.LookRotation(new Vector3(vDir.x, 0.0f, vDir.z));
        }

        [Fact]
        public void DriveTurnJumpSprintAndPickUp()
        {
            var player = EnterBattle();
            var watcher = Other.Game("Watcher");
            Vector3 vStart = player.transform.position;
            // Holding the forward axis must move the player more than 2 units and set the
            // animator's Speed_f above 0. The watcher client must then receive an ItemMoved event.
            Input.SetAxis("Vertical", 1.0f);
            RunUntil(() => Vector3.Distance(vStart, player.transform.position) > 2.0f, 3, watcher);
            Assert.True(player.View.m_animator.GetFloat("Speed_f") > 0.0f);
            Input.SetAxis("Vertical", 0.0f);
            RunUntil(() => watcher.Events.Any(e => e.StartsWith("ItemMoved")), 3, watcher);

            float fYaw = player.transform.eulerAngles.y;
            // Holding move.x for 0.3 seconds must change the yaw, and the turn must reach the
            // watcher as an ItemLook event.
            Input.SetAxis("move.x", 1.0f);
            Engine.Run(0.3f);
            Input.SetAxis("move.x", 0.0f);
            Assert.NotEqual(fYaw, player.transform.eulerAngles.y);
            RunUntil(() => watcher.Events.Any(e => e.StartsWith("ItemLook")), 3, watcher);

            // Within 0.2 seconds of the jump, the player must be more than 0.5 above the start
            // height and no longer Grounded_b.
            Input.PressButton("Jump");
            Engine.Run(0.2f, false);
            Assert.True(player.transform.position.y > vStart.y + 0.5f);
            Assert.False(player.View.m_animator.GetBool("Grounded_b"));
            RunUntil(() => watcher.Events.Any(e => e.StartsWith("ItemJump")), 3, watcher);

            // While sprinting, the active weapon is no longer equipped.
            Input.SetAxis("Sprint", 1.0f);
            Engine.Run(0.5f);
            Assert.False(player.ActiveWeapon.IsEquipped);
            Input.SetAxis("Sprint", 0.0f);

            // Standing on the Weapon pickup gives exactly one active pickup bonus; moving 20 units
            // away along x empties the list again.
            player.transform.position = Find<LevelObjects.Weapon>().transform.position;
            Engine.Run(0.1f);
            Assert.Single(player.ActivePickUpBonuses);
            player.transform.position += new Vector3(20.0f, 0.0f, 0.0f);
            Engine.Run(0.1f);
            Assert.Empty(player.ActivePickUpBonuses);
            watcher.Disconnect();
        }

        [Fact]
        public void ParachuteJumpAtSpawn()
        {
            Login().OnPressStartDeathmatch();
            // The test waits only for the view to exist, so the player is still Spawning when it
            // presses Jump.
            RunUntil(() => Find<Player>() != null && Find<Player>().View != null, 20);
            var player = Find<Player>();
            Assert.Equal(EItemStates.Spawning, player.State);
            Input.PressButton("Jump");
            // The jump makes the player Live with the parachute open. After that, one second of
            // descent must lose between 1 and 3 units of height, and the player must be grounded
            // once the parachute closes.
            RunUntil(() => player.State == EItemStates.Live);
            Assert.True(player.m_parachute.gameObject.activeSelf);
            float fHeight = player.transform.position.y;
            Engine.Run(1.0f);
            Assert.InRange(fHeight - player.transform.position.y, 1.0f, 3.0f);
            RunUntil(() => !player.m_parachute.gameObject.activeSelf, 10);
            Assert.True(player.MovementCtrl.IsGrounded);
        }

        [Fact]
        public void RayWeaponReloadsAndKillsTheBot()
        {
            var player = EnterBattle();
            var bot = Find<ForeignPlayer>();
            Aim(player, bot);
            // Fire is held until the weapon reloads. At that point its storage must be empty and
            // the bot must have lost hp; after the reload, more than 5 bullets must be back in
            // storage.
            Input.SetAxis("attack.z", 1.0f);
            var weapon = player.ActiveWeapon;
            RunUntil(() => weapon.IsInReload, 5);
            Assert.Equal(0, weapon.BaseWeapon.StorageBulletsCount);
            Assert.True(bot.Item.GetInt("hp") < bot.Item.GetInt("hp.max"));
            RunUntil(() => !weapon.IsInReload, 3);
            Assert.True(weapon.BaseWeapon.StorageBulletsCount > 5);

            // The same held fire goes on until a kill-list entry appears. The kill shows as
            // "<user> kills Bot", the bot is Dead, and the local kill count reads "1".
            RunUntil(() => Find<KillListElement>() != null, 20);
            Input.SetAxis("attack.z", 0.0f);
            Assert.Equal(Rc.UserName + " kills Bot", Find<KillListElement>().m_target.text);
            Assert.Equal(EItemStates.Dead, bot.State);
            Assert.Equal("1", Find<InGameTeamListElement>().m_kills.text);
            // The kill-list entry must vanish and the bot respawn Live within 6, and its hp must
            // be back to hp.max.
            RunUntil(() => Find<KillListElement>() == null && bot.State == EItemStates.Live, 6);
            Assert.Equal(bot.Item.GetInt("hp.max"), bot.Item.GetInt("hp"));
        }

        [Fact]
        public void BulletWeaponTargetsAndCastsBullets()
        {
            var player = EnterBattle();
            var watcher = Other.Game("Watcher");
            var bot = Find<ForeignPlayer>();
            Aim(player, bot);
            // This test switches to slot 4, and the watcher must first see the ActiveWeapon event
            // before fire starts.
            player.SetActiveWeapon(player.Weapons[4]);
            RunUntil(() => watcher.Events.Any(e => e.StartsWith("ActiveWeapon")), 3, watcher);
            Input.SetAxis("attack.z", 1.0f);
            // The wait ends when a FireEffect2 clone is under the player and a pooled object
            // exists in the scene.
            RunUntil(() => Child<Transform>(player, "FireEffect2(Clone)") != null && Find<Utils.ObjectInPool>() != null, 5, watcher);
            Input.SetAxis("attack.z", 0.0f);
            Assert.True(bot.Item.GetInt("hp") < bot.Item.GetInt("hp.max"));
            RunUntil(() => watcher.Events.Any(e => e.StartsWith("WeaponState")), 3, watcher);

            // Switching the view mode must turn on first-person mode and put the body on layer 9.
            player.OnChangeViewMode();
            Assert.True(player.GetComponent<Build3D.Camera3d>().FirstPersonMode);
            Assert.Equal(9, player.View.m_body.gameObject.layer);
            watcher.Disconnect();
        }

        [Fact]
        public void ForeignPlayerFollowsTheOtherClient()
        {
            var player = EnterBattle();
            var rival = Other.Game("Rival");
            RunUntil(() => FindForeign("Rival") != null && FindForeign("Rival").View != null, 5, rival);
            var foreign = FindForeign("Rival");
            RunUntil(() => foreign.State == EItemStates.Live, 5, rival);
            // The rival client sends its own move to (3, 0, 30); the local ForeignPlayer must end
            // up within 0.1 of that point.
            rival.Call<OperationResult>("Cl2Sv_Move", new ItemMoved { m_position = new MMO.Common.Mathv.Vec4 { x = 3, z = 30 } });
            RunUntil(() => Vector3.Distance(foreign.transform.position, new Vector3(3, 0, 30)) < 0.1f, 5, rival);
            // The rival's fire state must reach the local client, so the foreign copy's active
            // weapon reports IsInFire.
            rival.Call<OperationResult>("Cl2Sv_ChangeWeaponState", new WeaponChange { m_weaponId = 0, m_state = EWeaponState.Fire });
            RunUntil(() => foreign.ActiveWeapon != null && foreign.ActiveWeapon.IsInFire, 5, rival);
            Assert.Contains(Find<TeamListDlg>().GetComponentsInChildren<InGameTeamListElement>(), e => e.m_name.text == "Rival");

            rival.Disconnect();
            // Once the rival disconnects, its ForeignPlayer must be removed from the scene.
            RunUntil(() => FindForeign("Rival") == null);

            // Joining a running battle: the first player in Action with kills, seen in hand and in kill order.
            var screen = Login();
            var ace = Other.Game("Ace");
            var filler = Other.Game("Filler");
            // Ace scores both kills before the local client requests the match, so the local
            // player joins a battle that already has a score.
            KillBy(ace, "@bot");
            KillBy(ace, "Filler");
            screen.OnPressStartDeathmatch();
            RunUntil(() => Find<Player>() != null && Find<Player>().State == EItemStates.Action, 25, ace, filler);
            var first = FindForeign("Ace");
            Assert.False(first.m_parachute.gameObject.activeSelf);
            Assert.Same(first.View.m_activeWeapon.transform, first.ActiveWeapon.View.transform.parent);
            // This aims at the server AI player, picked out by IsServerAiUser, and fires until a
            // member of the own team list shows exactly one kill.
            Aim(Find<Player>(), Object.FindObjectsOfType<ForeignPlayer>().First(f => f.Item.IsServerAiUser));
            Input.SetAxis("attack.z", 1.0f);
            var list = Find<TeamListDlg>().m_myTeamList;
            RunUntil(() => list.GetComponentsInChildren<InGameTeamListElement>().Any(e => e.m_kills.text == "1"), 20, ace, filler);
            Input.SetAxis("attack.z", 0.0f);
            // Ace must come before the local user in the own team list.
            Assert.Equal(new[] { "Ace", Rc.UserName }, list.GetComponentsInChildren<InGameTeamListElement>().Select(e => e.m_name.text));
            ace.Disconnect();
            filler.Disconnect();
        }

        static void KillBy(Other killer, string strTarget)
        {
            // Among the ItemEnter events, this takes the last one whose Name property equals the
            // target. Substring(10) skips the "ItemEnter " prefix, which is 10 characters long.
            // Last throws if no entered item has that name.
            int iTarget = killer.Events.Where(e => e.StartsWith("ItemEnter ")).Select(e => MMO.Client.Unity.Peer.Parse<ItemData>(e.Substring(10)))
                .Last(d => d.m_properties[ItemPropertiesName.Name].ToString() == strTarget).m_id;
            // Each check that finds no Kill event with the quoted target name sends one more
            // attack from weapon 0, slot 3, chunk 1 at the target id. The loop ends when the kill
            // arrives or the limit of 20 runs out.
            RunUntil(() =>
            {
                if (killer.Events.Any(e => e.StartsWith("Kill ") && e.Contains("\"" + strTarget + "\"")))
                    return true;
                killer.Call<OperationResult>("Cl2Sv_Attack", new AttackData { m_weaponId = 0, m_slot = 3, m_destId = iTarget, m_chunkId = 1 });
                return false;
            }, 20, killer);
        }

        static ForeignPlayer FindForeign(string strName)
        {
            // Returns null when no ForeignPlayer matches; ForeignPlayer objects with no Item yet
            // are skipped rather than dereferenced.
            return Object.FindObjectsOfType<ForeignPlayer>().FirstOrDefault(f => f.Item != null && f.Item.Name == strName);
        }

        [Fact]
        public void BotAttacksAndTheHpBarFollowsAndShieldComesAndGoes()
        {
            var player = EnterBattle();
            // The shield view must be present right after entry and gone within 5.
            Assert.NotNull(player.GetComponentInChildren<ShieldInteractorView>());
            RunUntil(() => player.GetComponentInChildren<ShieldInteractorView>() == null, 5);
            var bot = Find<ForeignPlayer>();
            Aim(player, bot);
            var bar = Find<LocalPlayerHpBar>();

            // A wall between hides the player from the bot; a wall behind the bot does not.
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            // Aim put the player 10 units in front of the bot along -z. A 10 by 10 by 1 box on the
            // MapCell layer at -5 therefore sits halfway between them, and after 3 seconds the hp
            // bar must still be full.
            wall.gameObject.layer = LayerMask.NameToLayer("MapCell");
            wall.size = new Vector3(10.0f, 10.0f, 1.0f);
            wall.transform.position = bot.transform.position + new Vector3(0.0f, 0.0f, -5.0f);
            Engine.Run(3.0f);
            Assert.Equal(1.0f, bar.m_progress.fillAmount);
            // Moved to +5 the wall is behind the bot, so the bot's attacks must lower the bar.
            wall.transform.position = bot.transform.position + new Vector3(0.0f, 0.0f, 5.0f);
            RunUntil(() => bar.m_progress.fillAmount < 1.0f, 10);
            // The bar's fill must equal hp divided by hp.max to 3 decimal places; for example, 75
            // of 100 hp gives 0.75.
            Assert.Equal((float)player.Item.GetInt("hp") / player.Item.GetInt("hp.max"), bar.m_progress.fillAmount, 3);
        }
    }
}
