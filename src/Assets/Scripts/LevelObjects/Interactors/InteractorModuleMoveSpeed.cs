/*
 * An InteractorView subclass that adds only a private effect field.
 */
using Core.Weapon;
using UnityEngine;

namespace LevelObjects
{
	public class InteractorModuleMoveSpeed : InteractorView
	{
		Transform m_moduleEffect;
	}
}
