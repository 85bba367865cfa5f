/*
 * Team scoreboard panel. OnConnectPlayer creates a row for each connected player item that is not
 * a server AI user, and the row places itself in a team list. Show fades the panel in or out with
 * a coroutine and asks every row to redo its team placement.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using EntryPoint;
using LevelObjects;
using MMO.Client.Unity;
using MMO.Client.Unity.Items;
using MMO.Common;
using MMO.Common.World.Rules;
using UnityEngine;

namespace UI
{
	public class TeamListDlg : MonoBehaviour 
	{
		public CanvasGroup m_group;
		public RectTransform m_myTeamList;
		public RectTransform m_enamyTeamList;
		public InGameTeamListElement m_elementPref;
		public RectTransform m_enamyTeam;

		// Use this for initialization
		void Start () 
		{
			
		}

		void OnDestroy()
		{
		}

		public void OnConnectPlayer(MMO.Client.Unity.Item item)
		{
			if(item.IsServerAiUser)
				return;

			// The row is created without a parent, because its Init moves it under the own-team or
			// enemy-team list.
			InGameTeamListElement cloneEl = Instantiate<InGameTeamListElement>(m_elementPref);
			cloneEl.Init(item, m_myTeamList, m_enamyTeamList);
		}

		public void Show(bool bShow)
		{
			if(bShow)
				gameObject.SetActive(true);
			
			// The enemy column is visible only when the rules have an enemy team.
			m_enamyTeam.gameObject.SetActive(Game.Instance.Rules.HaveEnamyTeam);

			// Any running fade is stopped first so a show and a hide do not change alpha together.
			StopAllCoroutines();
			StartCoroutine(AnimateShow(bShow));

			InGameTeamListElement [] arElements = GetComponentsInChildren<InGameTeamListElement>();
			foreach(InGameTeamListElement el in arElements)
				el.OnLocalPlayerChangeTeam();
		}

		/// <summary>
		/// Alpha moves by 0.1 every 0.05 seconds, waiting before each step, so a full fade takes
		/// about half a second. Showing stops near 0.9 and snaps to 1. Hiding stops at 0.1 or below
		/// and then deactivates the panel.
		/// </summary>
		IEnumerator AnimateShow(bool bShow)
		{
			while(true)
			{
				yield return new WaitForSeconds(0.05f);
				if(bShow)
				{
					m_group.alpha += 0.1f;
					if(m_group.alpha >= 0.9f)
						break;
				}
				else
				{
					m_group.alpha -= 0.1f;
					if(m_group.alpha <= 0.1f)
						break;
				}
			}
			
			if(bShow)
				m_group.alpha = 1;
			else
				gameObject.SetActive(false);
		}
	}
}
