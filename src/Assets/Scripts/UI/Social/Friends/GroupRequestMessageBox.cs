/*
 * Shows an incoming group invitation as a fading-in panel and answers it. Start hides the panel
 * and subscribes to the group-request event. Each request stores the sender's name and account id
 * and starts the fade. OK sends that id back and hides the panel, while Cancel only hides it.
 */
using System.Collections;
using MMO.Client.Unity.Operations;
using Reseption;
using TrueApi;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Social.Friends
{
	public class GroupRequestMessageBox : MonoBehaviour
	{
		public Text m_frienName;
		public CanvasGroup m_canvasGroup;
		/// <summary>
		/// Account id of the latest request; a second request before answering overwrites it, so OK
		/// answers only the newest one.
		/// </summary>
		int m_id = 0;

		public void Start()
		{
			m_canvasGroup.alpha = 0;
			m_canvasGroup.interactable = false;
			m_canvasGroup.blocksRaycasts = false;
			RcClient.Instance.Rc.OnGroupRequest += OnGroupRequest;
		}

		public void OnDestroy()
		{
			RcClient.Instance.Rc.OnGroupRequest -= OnGroupRequest;
		}
		

		void OnGroupRequest(MMO.Common.NetData.Rc2Cl_GroupRequest request)
		{
			m_frienName.text = request.m_name;
			m_id = request.m_accId;
			StartCoroutine(AnimateShow());
		}

		public void OnPressOk()
		{
			Cl2Rc_AddToGroupSuccess.SendRequest(RcClient.Instance.Rc, m_id, null);
			m_canvasGroup.interactable = false;
			m_canvasGroup.blocksRaycasts = false;
			m_canvasGroup.alpha = 0;
		}

		public void OnPressCancel()
		{
			m_canvasGroup.blocksRaycasts = false;
			m_canvasGroup.interactable = false;
			m_canvasGroup.alpha = 0;
		}

		IEnumerator AnimateShow()
		{
			while (true)
			{
				// Alpha rises by 0.05 every 0.05 s, so reaching 0.99 takes about 20 steps, roughly
				// one second; clicks stay blocked until then.
				yield return new WaitForSeconds(0.05f);
				m_canvasGroup.alpha += 0.05f;
				if (m_canvasGroup.alpha >= 0.99f)
					break;
			}

			m_canvasGroup.blocksRaycasts = true;
			m_canvasGroup.interactable = true;
			m_canvasGroup.alpha = 1;
		}
	}
}
