using Core.Weapon;
using MMO.Client.Unity.Control.CameraContol;
using UnityEngine;

namespace LevelObjects
{
	public class InteractorModuleMoveSpeed : InteractorView
	{
		Transform m_moduleEffect;
	}
}
