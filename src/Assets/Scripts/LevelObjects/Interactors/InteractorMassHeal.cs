/*
 * Declares the internal class InteractorMassHeal with no members.
 */
using UnityEngine;
using Core.Weapon;

namespace Assets.Scripts.LevelObjects.Interactors
{
	class InteractorMassHeal
	{
	}
}
