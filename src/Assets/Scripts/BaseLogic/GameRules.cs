/*
 * Holds battle-level state and player settings. GameRules registers itself as Game.Instance.Rules
 * when it wakes, and on destroy it unregisters only if it is still the registered one, so Game and
 * the targeting code read the current level's rules. It records the local player and raises an
 * event when that player changes team. GameSettings applies sound and quality from PlayerPrefs,
 * and LocalStorage keeps the token and selected mech in a JSON file. AnimController forwards
 * fighter state to the parameters of the tank's animator.
 */
using System;
using System.IO;
using System.Text.Json;
using LevelObjects;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Правила боя на уровне: локальный игрок и команды.
    /// </summary>
    public class GameRules : MonoBehaviour
    {
        public bool m_haveEnamyTeam = true;

        public Player LocalPlayer { get; private set; }

        public bool HaveEnamyTeam
        {
            get { return m_haveEnamyTeam; }
        }

        public event Action onChangeLocalPlayerTeam;

        void Awake()
        {
            Game.Instance.Rules = this;
        }

        void OnDestroy()
        {
            // The check keeps a newer GameRules registered if an older one is destroyed after the
            // newer one woke.
            if (Game.Instance.Rules == this)
                Game.Instance.Rules = null;
        }

        public void OnCreatePlayer(Player player)
        {
            LocalPlayer = player;
        }

        public void OnCangePlayerTeam(Player player, int iTeam)
        {
            // Only the local player's team change raises the event, and the team number is not
            // passed on.
            if (player == LocalPlayer && onChangeLocalPlayerTeam != null)
                onChangeLocalPlayerTeam();
        }
    }

    public class GameSettings
    {
        public const string PlayerPrefs_ControlId = "controls";

        public string ServerAddress;
        public string ApplicationName;

        public static void ApplySound()
        {
            // The stored int becomes the volume directly: 1, the default, is full volume and 0 is
            // silent.
            AudioListener.volume = PlayerPrefs.GetInt("sound", 1);
        }

        public static void ApplyRenderQuality()
        {
            // The quality level index defaults to 2 when none is saved.
            QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("quality", 2));
        }
    }

    /// <summary>
    /// Данные игрока, сохраняемые между запусками.
    /// </summary>
    public class LocalStorage
    {
        static LocalStorage s_instance;

        public string m_accessToken;
        public int m_selectedMech;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "LocalStorage.json"); }
        }

        public static LocalStorage Instance
        {
            get
            {
                if (s_instance == null)
                {
                    // Loaded once from the JSON file on first access. With no file, a fresh
                    // instance with default fields is used until Save writes one.
                    s_instance = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<LocalStorage>(File.ReadAllText(FilePath), StaticDb.JsonOptions)
                        : new LocalStorage();
                }
                return s_instance;
            }
        }

        public void Save()
        {
            // The directory is created first because WriteAllText fails when the directory does
            // not exist.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(this, StaticDb.JsonOptions));
        }
    }
}

namespace Scripts.Core
{
    /// <summary>
    /// Передаёт состояние бойца в параметры аниматора его танка.
    /// </summary>
    public class AnimController
    {
        LevelObjects.ItemView m_owner;

        Animator Animator
        {
            // Null when there is no owner or no tank view yet, which makes every setter below a
            // no-op until Init supplies an owner with a view.
            get { return m_owner != null && m_owner.View != null ? m_owner.View.m_animator : null; }
        }

        public void Init(LevelObjects.ItemView owner)
        {
            m_owner = owner;
        }

        public void SetDead(bool bDead)
        {
            if (Animator != null) Animator.SetBool("Dead_b", bDead);
        }

        public void SetFire(bool bFire)
        {
            if (Animator != null) Animator.SetBool("Fire_b", bFire);
        }

        public void SetReload(bool bReload)
        {
            if (Animator != null) Animator.SetBool("Reload_b", bReload);
        }

        public void SetGrounded(bool bGrounded)
        {
            if (Animator != null) Animator.SetBool("Grounded_b", bGrounded);
        }

        public void SetItemId(int iId)
        {
            if (Animator != null) Animator.SetInteger("WeaponType_int", iId);
        }

        public void UpdateSpeed(float fSpeed)
        {
            if (Animator != null) Animator.SetFloat("Speed_f", fSpeed);
        }
    }
}
