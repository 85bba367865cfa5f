/*
 * Runs a simple auto-attack for a foreign player. Each update, at most once every 0.4 seconds, it
 * checks that the local player exists and is in the Action state. It then scans colliders within
 * 30 units and picks the first other item view that has no MapCell collider between the first
 * weapon slot and the target. For that target it sends one Attack AI request to the server.
 */
using System.Collections.Generic;
using MMO.Client.Unity.Operations;
using UnityEngine;

namespace LevelObjects
{
	public class AiControll
	{
		ForeignPlayer	m_owner;
		float			m_fOldAttackTime;

		public AiControll(ForeignPlayer owner)
		{
			m_owner = owner;
		}

		public void Attack(Vector3 vTo)
		{
			Cl2Sv_AiRequest.SendRequest(Core.Game.Instance.NetGame, m_owner.Item.Id,
				(MMO.Common.Operations.Cl2Sv_AiRequest.EAiReqType.Attack), m_owner.View.m_weaponSlots[0].transform.position, vTo, null);
		}

		public void OnUpdate(float fDt)
		{
			CheckAttack();
		}
		private void CheckAttack()
		{
			// The timestamp is reset before the later checks, so a pass that finds no local player
			// or no target still waits another 0.4 seconds.
			if (Time.time - m_fOldAttackTime < 0.4f)
			{
				return;
			}
			m_fOldAttackTime = Time.time;

			if (Core.Game.Instance.Rules.LocalPlayer == null)
			{
				return;
			}

			if (Core.Game.Instance.Rules.LocalPlayer.State == MMO.Common.EItemStates.Action)
			{
				List<LevelObjects.ItemView> list = new List<LevelObjects.ItemView>();
				var items = Physics.OverlapSphere(m_owner.transform.position, 30);
				foreach (var item in items)
				{
					if (item.attachedRigidbody == null)
					{
						continue;
					}
					var view = item.attachedRigidbody.GetComponent<LevelObjects.ItemView>();
					// The owner's own item is skipped, so it never targets itself.
					if (view != null && view.Item != this.m_owner.Item)
					{
						list.Add(view);
					}
				}

				foreach (var view in list)
				{
					var vAttckPoint = view.transform.position;
					// Setting the target point to the muzzle height makes the line-of-sight ray
					// horizontal, so only MapCell colliders at that height can block it.
					vAttckPoint.y = m_owner.View.m_weaponSlots[0].transform.position.y;
					Debug.DrawLine(m_owner.View.m_weaponSlots[0].transform.position, vAttckPoint);
					var layer = 1 << LayerMask.NameToLayer("MapCell");
					var vAttckDir = vAttckPoint - m_owner.View.m_weaponSlots[0].transform.position;
					if (!Physics.Raycast(m_owner.View.m_weaponSlots[0].transform.position, vAttckDir.normalized, vAttckDir.magnitude, layer))
					{
						// The request uses the target's real position, not the flattened one, and
						// returning here sends at most one attack per check.
						Attack(view.transform.position);
						return;
					}
				}
			}
		}
	}
}
