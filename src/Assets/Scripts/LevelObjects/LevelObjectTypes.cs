/*
 * Serializable holders for named prefabs and tagged emoji sprites. Weapon is a trigger that tells
 * a Player when it enters or leaves this weapon's pickup area.
 */
using System;
using UnityEngine;

namespace LevelObjects
{
    [Serializable]
    public class ObjectInfo
    {
        public string m_strName;
        public Transform m_prefab;
    }

    [Serializable]
    public struct EmojiInfo
    {
        public string m_tag;
        public Sprite m_sprite;
    }

    /// <summary>
    /// Оружие на уровне: зона подбора сообщает игроку о входе и выходе.
    /// </summary>
    public class Weapon : MonoBehaviour
    {
        public int m_weaponId;

        void OnTriggerEnter(Collider col)
        {
            // Only colliders whose own object has a Player component count; all others are
            // ignored.
            var player = col.GetComponent<Player>();
            if (player != null)
                player.OnEnterToPickUpArea(this);
        }

        void OnTriggerExit(Collider col)
        {
            var player = col.GetComponent<Player>();
            if (player != null)
                player.OnExitFromPickUpArea(this);
        }
    }
}
