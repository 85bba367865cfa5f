/*
 * Declares the shot, animation and slot kinds that weapons and tanks use. It also declares
 * TargeringModule, which on each OnUpdate scans every ItemView for the nearest valid target and
 * keeps it for IsCanBeginFire and GetTarget. Init must supply the weapon before the first
 * OnUpdate.
 */
using LevelObjects;
using UnityEngine;

namespace Core.Weapon
{
    public enum EWeaponShootType
    {
        ByRay,
        ByBullet,
    }

    public enum EWeaponAnimationType
    {
        NONE,
        MOVE_BACK,
        SAW,
        ROTATE,
        PARTICLES,
    }

    /// <summary>
    /// Слот оружия на танке; значение - индекс слота бойца.
    /// </summary>
    public enum ESlotType
    {
        /// <summary>
        /// Values 0 to 7 double as slot indices.
        /// </summary>
        PISTOL,
        MELEE,
        GRENADE,
        AUTO1,
        AUTO2,
        AID1,
        AID2,
        AID3,
    }

    /// <summary>
    /// Наведение: ближайший живой противник в секторе перед оружием и в пределах дальности.
    /// </summary>
    public class TargeringModule : MonoBehaviour
    {
        public float m_angle = 30.0f;

        WeaponController m_weapon;
        ItemView m_target;

        public void Init(WeaponController weapon)
        {
            m_weapon = weapon;
        }

        public void OnUpdate()
        {
            // The target is cleared first, so it is null whenever this pass finds nothing.
            m_target = null;
            var owner = m_weapon.BaseWeapon.Owner;
            Transform from = m_weapon.BulletSpawnPoint;
            // The search starts at the weapon's range, so only views at or within range count, and
            // each closer hit narrows it.
            float fBest = m_weapon.Range;
            foreach (var view in FindObjectsOfType<ItemView>())
            {
                if (view.Item == null || view.Item == owner || view.Item.State == MMO.Common.EItemStates.Dead)
                    continue;
                // Teammates are skipped only when rules exist and report an enemy team. Without
                // rules, every other living view is a candidate.
                if (view.Item.Team == owner.Team && Core.Game.Instance.Rules != null && Core.Game.Instance.Rules.HaveEnamyTeam)
                    continue;
                Vector3 vTo = view.transform.position - from.position;
                float fDist = vTo.magnitude;
                // The cone is measured from the spawn point's forward direction. With m_angle 30,
                // a view 40 degrees off is skipped.
                if (fDist <= fBest && Vector3.Angle(from.forward, vTo) <= m_angle)
                {
                    fBest = fDist;
                    m_target = view;
                }
            }
        }

        public bool IsCanBeginFire()
        {
            return m_target != null;
        }

        public ItemView GetTarget()
        {
            return m_target;
        }
    }
}
