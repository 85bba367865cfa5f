/*
 * Runs the launch sequence: Start hides the error dialogs, applies the saved sound and render
 * settings, listens for connection changes and starts two web requests. CheckRouter fetches the
 * server address, or shows the network error dialog, and then calls Login. Reaching the Connected
 * state sends the login request with a persisted token. Login_Response loads the hangar scene only
 * on success with a new-character result, shows the version dialog on a wrong version, and
 * otherwise reloads this scene after two seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Fabric.Answers;
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.Reseption;
using MMO.Common.Operations;
using Reseption;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class StartScreen : MonoBehaviour
	{
		public Transform m_wifiErrorDlg;
		public Transform m_versionErrorDlg;
		public Text m_serverWorksText;

		/// <summary>
		/// Created once as a random GUID and saved in local storage, so later launches send the
		/// same token.
		/// </summary>
		public string AccessToken
		{
			get
			{
				if (string.IsNullOrEmpty(LocalStorage.Instance.m_accessToken))
				{
					LocalStorage.Instance.m_accessToken = Guid.NewGuid().ToString();
					LocalStorage.Instance.Save();
				}
				return LocalStorage.Instance.m_accessToken;
			}
		}

		public void Login()
		{
			// Already connected: run the Connected branch directly instead of waiting for a state
			// change.
			if (RcClient.Instance.ConnectState == ERcConnectState.Connected)
			{
				RcClient_OnChangeConnectState(RcClient.Instance.ConnectState);
				return;
			}

			// A failed connect attempt reloads the scene, which starts the whole launch sequence
			// again.
			if (!RcClient.Instance.Connect())
				OnPressRefrash();
		}

		public void OnPressRefrash()
		{
			Application.LoadLevel(Application.loadedLevelName);
		}

		public void OnPressUpdate()
		{
			// Opens the store page, then reloads the scene, restarting the launch sequence.
			Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.game");
			Application.LoadLevel(Application.loadedLevelName);
		}

		void Start()
		{
			m_wifiErrorDlg.gameObject.SetActive(false);
			m_versionErrorDlg.gameObject.SetActive(false);
			StartCoroutine(CheckRouter());
			StartCoroutine(CheckMessage());
			GameSettings.ApplySound();
			GameSettings.ApplyRenderQuality();

			// Lets the Connected state reached after Connect trigger the login request.
			RcClient.Instance.OnChangeConnectState += RcClient_OnChangeConnectState;
		}

		void OnDestroy()
		{
			RcClient.Instance.OnChangeConnectState -= RcClient_OnChangeConnectState;
		}

		void RcClient_OnChangeConnectState(ERcConnectState state)
		{
			switch (state)
			{
				case ERcConnectState.Connected:
					MMO.Client.Unity.Operations.Login.SendRequest(RcClient.Instance.Rc, AccessToken, Login_Response);
					break;
				case ERcConnectState.Connecting:
					break;
				case ERcConnectState.Disconnected:
					break;
			}
		}

		void Login_Response(MMO.Common.IOperationHandler handler, MMO.Common.EOpRet retCode)
		{
			MMO.Client.Unity.Operations.Login.Handler h = (handler as MMO.Client.Unity.Operations.Login.Handler);

			// Both conditions are required; a Success code with any other login type falls into
			// the error branch.
			if (retCode == MMO.Common.EOpRet.Success && h.Response.m_eLoginType == MMO.Common.Operations.ELoginType.NewCharacter)
			{
				#region Успешная авторизация

				Debug.Log("Login SUCCESS");
				Application.LoadLevel("MechAngar");

				#endregion
			}
			else
			{
				#region Ошибка авторизации

				Debug.Log("Login FAULED, code:" + retCode.ToString());
				if (h.Response.m_eLoginType == MMO.Common.Operations.ELoginType.ServerNotWork)
				{
					Invoke("OnPressRefrash", 2.0f);
				}
				else if (h.Response.m_eLoginType == MMO.Common.Operations.ELoginType.WrongVersion)
				{
					m_versionErrorDlg.gameObject.SetActive(true);
				}
				else
				{
					Invoke("OnPressRefrash", 2.0f);
				}

				// Failures are also reported to Answers analytics as a login event carrying the
				// return code and network reachability.
				string eventType = "guest";
				bool? eventdata = false;
				Dictionary<string, object> attributes = new Dictionary<string, object>();
				attributes.Add("error", retCode.ToString());				
				attributes.Add("internet", Application.internetReachability.ToString());
				Answers.LogLogin(eventType, eventdata, attributes);

				#endregion
			}
		}

		IEnumerator CheckRouter()
		{
			string url = string.Format("http://game-server.example/rest/game/router.php?v={0}&protocol={1}&platform={2}",
				Application.version, MMO.Common.Operations.Login.PROTOCOL_ID, Application.platform.ToString());
			Debug.Log("Router:" + url);
			WWW www = new WWW(url);

			while (!www.isDone)
				yield return www;

			// On error the stored server address is left unchanged, but Login still runs below.
			if (www.error != null)
			{
				m_wifiErrorDlg.gameObject.SetActive(true);
				string eventType = "wifierr";
				Dictionary<string, object> attributes = new Dictionary<string, object>();
				attributes.Add("error", www.error);
				attributes.Add("internet", Application.internetReachability.ToString());
				Answers.LogCustom(eventType, attributes);
			}
			else
				Reseption.RcClient.Settings.ServerAddress = www.text;
			www.Dispose();
			Login();
		}

		IEnumerator CheckMessage()
		{
			WWW www = new WWW("http://game-server.example/rest/game/message");

			while (!www.isDone)
				yield return www;

			// Replaces the label only when the reply is longer than one character, so an empty or
			// one-character reply keeps the existing text.
			if (www.text.Length > 1)
				m_serverWorksText.text = www.text;

			www.Dispose();
		}
	}
}
