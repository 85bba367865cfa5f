/*
 * An InteractorView subclass that only adds private fields.
 */
using Core.Weapon;
using UnityEngine;


namespace LevelObjects
{
	public class InteractorJump: InteractorView
	{
		WeaponView m_module;
		float m_startTime;
		float m_startFar = 100;
		ItemView m_owner;
	}
}
