/*
 * An InteractorView subclass that adds no members of its own.
 */
using MMO.Client.Unity.Items;
using MMO.Common;
using Core.Weapon;
using UnityEngine;

namespace LevelObjects
{
    public class ShieldInteractorView : InteractorView
    {

    }
}
