/*
 * An InteractorView subclass that only adds private fields.
 */
using UnityEngine;
using Core.Weapon;

namespace LevelObjects
{
	public class InteractorModuleRepair: InteractorView
	{
		WeaponView m_module;
		ItemView m_owner;
	}
}
