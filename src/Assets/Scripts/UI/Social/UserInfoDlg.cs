/*
 * Shows another user's info, with a wait view and a done view. SetWait switches between the two
 * and shows the add-friend button only when Online is true. Pressing that button hides it, sends a
 * friend request for Id through the reception client, and brings the button back after five
 * seconds.
 */
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.Reseption;
using Reseption;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Social
{
	public class UserInfoDlg : MonoBehaviour
	{
		public Text m_name;
		public Text m_online;
		public Text m_level;
		public Transform m_wait;
		public Transform m_complite;
		public Transform m_buttonAddFriend;

		public bool Online { get; set; }
		public int Id { get; set; }

		public void SetWait(bool bWait)
		{
			m_wait.gameObject.SetActive(bWait);
			m_complite.gameObject.SetActive(!bWait);
			if (Online)
				m_buttonAddFriend.gameObject.SetActive(true);
			else
				m_buttonAddFriend.gameObject.SetActive(false);
		}

		public void OnPressExit()
		{
			gameObject.SetActive(false);
		}

		void ActivateAddFriendButton()
		{
			m_buttonAddFriend.gameObject.SetActive(true);
		}

		public void OnPressAddToFriend()
		{
			m_buttonAddFriend.gameObject.SetActive(false);
			Cl2Rc_TryAddFriend.SendRequest(RcClient.Instance.Rc, Id, null);
			// Invoke finds the method by its name string, so renaming ActivateAddFriendButton
			// stops the button from coming back.
			Invoke("ActivateAddFriendButton", 5);
		}
	}
}
