/*
 * Shows one player's row in the in-game team list and keeps it in step with that player's item.
 * Init subscribes to the item's destroy, property-changed and set-property events and to the
 * rules' team-change event, fills the texts, and moves the row under the own-team or enemy-team
 * list. Later property changes each refresh one field, re-sort the rows by kills, or move the row
 * again. The row removes itself when the item is destroyed or becomes a server AI user, and
 * OnDestroy drops the subscriptions.
 */
using System.Linq;
using Core;
using EntryPoint;
using MMO.Client.Unity.Items;
using MMO.Common;
using MMO.Common.World.Rules;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class InGameTeamListElement : MonoBehaviour
	{
		public Text m_name;
		public Text m_kills;
		public Text m_death;
		public Text m_level;

		MMO.Client.Unity.Item m_item;
		RectTransform m_myTeamList;
		RectTransform m_enamyTeamList;

		public int Kills { get; private set; }

		void OnEnable()
		{
			// Unity runs OnEnable when the instantiated row first activates, before Init has set
			// m_item, so that first call does nothing; Init calls it again once the item is known.
			if (m_item == null)
				return;

			AvatarItem avatar = m_item as AvatarItem;
			if (avatar != null)
			{
				m_name.text = Game.Instance.LocalizeString(m_item.Name);
				m_kills.text = avatar.KillsStats.ToString();
				// Kills is cached on the row so the kill sort below can compare rows without
				// reaching their avatars.
				Kills = avatar.KillsStats;
				m_death.text = avatar.DeathStats.ToString();
				m_level.text = Game.Xp2LevelName(avatar.Xp);
			}
		}

		void OnDestroy()
		{
			if (Game.Instance.Rules != null)
			{
				Game.Instance.Rules.onChangeLocalPlayerTeam -= OnLocalPlayerChangeTeam;
				if (m_item != null)
				{
					m_item.OnDestroy -= OnItemDestroy;
					m_item.PropertyChanged -= OnPropChanged;
					m_item.SetProperty -= OnSetProperty;
				}
			}
		}

		public void Init(MMO.Client.Unity.Item item, RectTransform myTeam, RectTransform enamyTeam)
		{
			m_item = item;
			m_item.OnDestroy += OnItemDestroy;
			m_item.PropertyChanged += OnPropChanged;
			m_item.SetProperty += OnSetProperty;
			m_myTeamList = myTeam;
			m_enamyTeamList = enamyTeam;
			OnEnable();

			Game.Instance.Rules.onChangeLocalPlayerTeam += OnLocalPlayerChangeTeam;
			// Placing the row needs the local player's team, so it waits for the team-change event
			// if the local player item does not exist yet.
			if (Game.Instance.Rules.LocalPlayer != null && Game.Instance.Rules.LocalPlayer.Item != null)
				OnLocalPlayerChangeTeam();
		}

		void OnSetProperty(MMO.Client.Unity.Item item)
		{
			if (item.IsServerAiUser)
				Destroy(gameObject);
		}

		void OnPropChanged(MMO.Client.Unity.Item item, string name, object val)
		{
			if (ItemPropertiesName.Xp == name)
			{
				AvatarItem avatar = m_item as AvatarItem;
				m_level.text = Game.Xp2LevelName(avatar.Xp);
				return;
			}

			if (ItemPropertiesName.Name == name)
			{
				m_name.text = Game.Instance.LocalizeString(m_item.Name);
				return;
			}

			if (CTF.Property_ItemDeads == name)
			{
				AvatarItem avatar = m_item as AvatarItem;
				m_death.text = avatar.DeathStats.ToString();
				return;
			}

			if (CTF.Property_ItemTeam == name)
			{
				OnLocalPlayerChangeTeam();
				return;
			}

			if (CTF.Property_ItemKills == name)
			{
				AvatarItem avatar = m_item as AvatarItem;
				Kills = avatar.KillsStats;
				m_kills.text = avatar.KillsStats.ToString();

				int index = 0;
				InGameTeamListElement[] arElements = transform.parent.GetComponentsInChildren<InGameTeamListElement>();
				// Ordering by 10000 minus kills sorts by kills, highest first: 12 kills gives 9988
				// and comes before 3 kills at 9997. Each row's sibling index is then its rank
				// within the current parent.
				foreach (InGameTeamListElement element in arElements.OrderBy(e => 10000 - e.Kills))
				{
					element.transform.SetSiblingIndex(index);
					index++;
				}
				return;
			}

			if (ItemPropertiesName.ServerAi == name)
			{
				Destroy(gameObject);
				return;
			}
		}

		public void OnLocalPlayerChangeTeam()
		{
			if (Game.Instance.Rules.HaveEnamyTeam)
			{
				// SetParent with false keeps the row's local layout values instead of its world
				// position.
				if (m_item.Team == Game.Instance.Rules.LocalPlayer.Item.Team)
					transform.SetParent(m_myTeamList, false);
				else
					transform.SetParent(m_enamyTeamList, false);
			}
			else
			{
				transform.SetParent(m_myTeamList, false);
			}
		}

		void OnItemDestroy(MMO.Client.Unity.Item item)
		{
			// Clearing m_item makes OnEnable and OnDestroy skip the item from here on.
			m_item = null;
			AppEntry.DestroyGameObject(gameObject, 0f);
		}
	}
}
