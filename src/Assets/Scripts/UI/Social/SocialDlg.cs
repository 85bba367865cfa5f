/*
 * Closes the social dialog by deactivating its own game object when the exit button is pressed.
 */
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.Reseption;
using Reseption;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Social
{
	public class SocialDlg : MonoBehaviour
	{
		public void OnPressExit()
		{
			gameObject.SetActive(false);
		}
	}
}
