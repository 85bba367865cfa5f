/*
 * Checks the battle level's scene objects with no server involved. All tests but the last load
 * Level1 through TestGame.Load, which resets the Engine first, and then advance time with
 * Engine.Run. Root looks objects up by name among the scene's root objects, and Find returns an
 * object of the requested type. The last test reads the game's static data helpers directly.
 */
using System.Linq;
using Core;
using LevelObjects;
using UI;
using UnityEngine;
using Xunit;
using static Tests.TestGame;

namespace Tests
{
    /// <summary>
    /// The battle level's own objects, in the level as the host lays it out (no world entered).
    /// </summary>
    public class LevelTests
    {
        /// <summary>
        /// Going through Load means Engine.Reset runs first, so nothing from an earlier test
        /// remains in the scene.
        /// </summary>
        static void LoadLevel()
        {
            Load("Level1");
        }

        static GameObject Root(string strName)
        {
            // First throws when no root has the name, so a missing panel fails the test instead of
            // yielding null.
            return Engine.Roots.First(r => r.name == strName);
        }

        [Fact]
        public void ControlPanelsFollowTheSelectedScheme()
        {
            // PlayerPrefs are cleared so the controls scheme starts from its default, which the
            // asserts expect to be panel 0.
            PlayerPrefs.DeleteAll();
            LoadLevel();
            Engine.Run(0.1f, false);
            Assert.True(Root("ControlsPanel0").activeSelf);
            Assert.False(Root("ControlsPanel1").activeSelf);
            // The mode change must swap both panels within the call, with no frame run in between.
            Game.Instance.OnChangeControlsMode(1);
            Assert.False(Root("ControlsPanel0").activeSelf);
            Assert.True(Root("ControlsPanel1").activeSelf);
        }

        [Fact]
        public void LightingAreaTintsTheAmbientNearTheCamera()
        {
            LoadLevel();
            var area = Find<LightingArea>();
            Color start = RenderSettings.ambientGroundColor;
            // The camera is put 25 units behind the area on z; colours are compared through
            // ToString, which rounds each channel, so tiny float drift between the two colours
            // doesn't fail the test.
            Camera.main.transform.position = area.transform.position - new Vector3(0.0f, 0.0f, 25.0f);
            Engine.Run(3.0f, false);
            Assert.Equal(area.m_color.ToString(), RenderSettings.ambientGroundColor.ToString());
            // Moving 500 units away must restore the ambient recorded before any tinting.
            Camera.main.transform.position = new Vector3(500.0f, 0.0f, 0.0f);
            Engine.Run(3.0f, false);
            Assert.Equal(start.ToString(), RenderSettings.ambientGroundColor.ToString());

            // Switched off while tinted, then on again away from it: the first ambient comes back.
            Camera.main.transform.position = area.transform.position - new Vector3(0.0f, 0.0f, 25.0f);
            Engine.Run(3.0f, false);
            // Both toggles happen with no frame run between them, so the area sees the camera far
            // away only after it is enabled again.
            area.gameObject.SetActive(false);
            Camera.main.transform.position = new Vector3(500.0f, 0.0f, 0.0f);
            area.gameObject.SetActive(true);
            Engine.Run(3.0f, false);
            Assert.Equal(start.ToString(), RenderSettings.ambientGroundColor.ToString());
        }

        [Fact]
        public void RadarViewBlinksAndHideZoneIsATrigger()
        {
            LoadLevel();
            var radar = Find<EnamyRadarView>().GetComponent<MeshRenderer>();
            // The renderer must be off at 0.6 seconds and on again 5 seconds later, at 5.6 seconds
            // of run time.
            Engine.Run(0.6f, false);
            Assert.False(radar.enabled);
            Engine.Run(5.0f, false);
            Assert.True(radar.enabled);
            Assert.True(Find<EnamyRadarHideZone>().GetComponent<BoxCollider>().isTrigger);
        }

        [Fact]
        public void TacticsCameraSwitchesModeAndQuality()
        {
            LoadLevel();
            Engine.Run(0.1f, false);
            var switcher = Find<TacticsCameraSwitcher>();
            var camera = switcher.GetComponent<Camera>();
            var quality = switcher.GetComponent<CameraQualityCheck>();
            // The asserts follow each SwitchMode with no frame run, so size, near clip and
            // projector state must change within the call.
            switcher.SwitchMode();
            Assert.Equal(38.0f, camera.orthographicSize);
            Assert.False(quality.m_projector.gameObject.activeSelf);
            switcher.SwitchMode();
            Assert.Equal(31.0f, camera.orthographicSize);
            Assert.Equal(-5.0f, camera.nearClipPlane);
            Assert.True(quality.m_projector.gameObject.activeSelf);
        }

        [Fact]
        public void FactoryPoolsBulletsEffectsAndEmoji()
        {
            LoadLevel();
            var factory = Factory.Instance;
            // FindEmoji returns a nullable value: a known tag gives one, an unknown tag gives
            // null.
            Assert.Equal(":)", factory.FindEmoji(":)").Value.m_tag);
            Assert.Null(factory.FindEmoji("?"));

            var bullet = factory.InstanceBullet(1, new Vector3(1.0f, 2.0f, 3.0f));
            Assert.Equal(new Vector3(1.0f, 2.0f, 3.0f), bullet.position);
            // Runs just past bullet 1's life_time from the static database; the expired bullet
            // must be inactive and handed back by the next request for that type.
            Engine.Run(StaticDb.Instance.bullet[1].life_time.Value + 0.1f, false);
            Assert.False(bullet.gameObject.activeSelf);
            Assert.Same(bullet, factory.InstanceBullet(1, Vector3.zero));

            Assert.NotNull(factory.SpawnEffect(factory.m_hitEffectBody, Vector3.zero, Quaternion.identity, 1.0f));
            // The same effect spawns at the origin but must give null 100 units away on x.
            Assert.Null(factory.SpawnEffect(factory.m_hitEffectBody, new Vector3(100.0f, 0.0f, 0.0f), Quaternion.identity, 1.0f));

            var tank = Object.Instantiate(factory.m_tanks[0]);
            // Every weapon slot of a copy of the first tank must sit under that tank, and the
            // slots must cover ESlotTypeCount distinct types.
            Assert.All(tank.m_weaponSlots, s => Assert.True(s.transform.IsChildOf(tank.transform)));
            Assert.Equal(ESlotTypeCount, tank.m_weaponSlots.Select(s => s.Type).Distinct().Count());
        }

        const int ESlotTypeCount = 8;

        [Fact]
        public void LevelsFollowTheDataFile()
        {
            // Experience to level as the data gives it: 0 and 99 map to 1, 100 to 2 and 100000 to
            // 5; LocalizeString translates "@bot" and passes a plain name through unchanged.
            Assert.Equal(1, Game.Xp2LevelId(0));
            Assert.Equal(1, Game.Xp2LevelId(99));
            Assert.Equal(2, Game.Xp2LevelId(100));
            Assert.Equal(5, Game.Xp2LevelId(100000));
            Assert.Equal("Private", Game.Xp2LevelName(150));
            Assert.Equal("Bot", Game.Instance.LocalizeString("@bot"));
            Assert.Equal("Player7", Game.Instance.LocalizeString("Player7"));
        }
    }
}
