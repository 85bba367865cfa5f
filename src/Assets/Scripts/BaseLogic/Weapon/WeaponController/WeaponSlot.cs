/*
 * A component that tags a scene object as a weapon slot of a given kind, with a flag for whether
 * it is visual, and maps slot kinds to broader weapon slot categories.
 */
using System;
using UnityEngine;
using MMO.DbProxy.StaticData;
using MMO.Client.Unity.Weapon;

namespace Core.Weapon
{
    public class WeaponSlot : MonoBehaviour
    {
        public ESlotType m_type;
        public bool m_visual;

        public ESlotType Type
        {
            get { return m_type; }
        }

        /// <summary>
        /// Both auto slots collapse into the single Auto category, so callers cannot tell them
        /// apart from the result.
        /// </summary>
        public static EWeaponSlotType GetWeaponSlotType(ESlotType type)
        {
            switch (type)
            {
                case ESlotType.PISTOL:
                    return EWeaponSlotType.Pistol;
                case ESlotType.MELEE:
                    return EWeaponSlotType.Melee;
                case ESlotType.GRENADE:
                    return EWeaponSlotType.Grenade;
                case ESlotType.AUTO1:
                case ESlotType.AUTO2:
                    return EWeaponSlotType.Auto;
                // Any kind not listed, including kinds added later, falls through to AidItem.
                default:
                    return EWeaponSlotType.AidItem;
            }
        }
    }
}
