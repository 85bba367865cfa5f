/*
 * Runs the matchmaking lobby. On start it asks for the game server list, pings every server,
 * reports the best ping per server name, then requests a game for SelectedVehicle and stores that
 * choice locally. When the server answers with a host and level, it waits two seconds and connects
 * Core.Game to that host. On the connection result it loads the level, or on failure returns to
 * the Start scene and logs the failure. FromCustomGame skips the server-list, ping and
 * game-request steps and the elapsed-time display.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using MMO.Client.Unity;
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.NetData;
using Reseption;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using EOpRet = MMO.Common.EOpRet;

#endregion

namespace UI
{
    public class Lobby : MonoBehaviour
    {
        public Text m_findGameTimer;
        public Text m_servers;

        private string m_strLevelName;

        /// <summary>
        /// Set in Start; the search timer in Update counts from it.
        /// </summary>
        private DateTime m_startTime;

        #region Properties

        public bool FromCustomGame { get; set; }

        /// <summary>
        /// Static, so its value is shared by every Lobby and survives scene loads; it is the
        /// vehicle sent with the game request.
        /// </summary>
        public static int SelectedVehicle { get; set; }

        #endregion

        #region Event Handling

        private void Start()
        {
            m_startTime = DateTime.Now;
            RcClient.Instance.Rc.OnRequestJoinGame += OnRequestJoinGame;
            Core.Game.Instance.OnConnectingResult += Game_OnConnectingResult;

            if (!FromCustomGame)
                Cl2Rc_GetGameServersList.SendRequest(Reseption.RcClient.Instance.Rc, Responce_GetGameServersList);

            Analytics.CustomEvent("LobbyStart");
        }

        private void Responce_GetGameServersList(IOperationHandler handler, EOpRet ret)
        {
            if (ret != EOpRet.Success)
                return;

            if (!FromCustomGame)
                StartCoroutine(CollectServersPing());
        }

        public static IEnumerator CollectServersPing(MonoBehaviour pingObj, Action success)
        {
            // A single server needs no measurement and gets ping 0.
            if (Reseption.RcClient.Instance.Rc.GameServers.Count == 1)
            {
                Reseption.RcClient.Instance.Rc.GameServers[0].ping = 0;
            }
            else
            {
                // Three rounds. Each round pings all servers in parallel on pingObj's coroutines,
                // and each server keeps the lowest ping seen across rounds.
                int iTryCount = 3;
                for (int a = 0; a < iTryCount; a++)
                {
                    var arPings = new List<Utils.WWWPing>();

                    foreach (var item in Reseption.RcClient.Instance.Rc.GameServers)
                    {
                        var ping = new Utils.WWWPing();
                        ping.UserData = item;
                        pingObj.StartCoroutine(ping.StartPing(item.connectionString, 1.0f));
                        arPings.Add(ping);
                    }

                    while (true)
                    {
                        bool bAllIsDone = true;
                        foreach (var item in arPings)
                        {
                            if (item.IsDone == true)
                            {
                                var sv = item.UserData as MMO.Client.Unity.Reseption.GameServerInfo;
                                // A negative stored ping counts as not yet measured, so any result
                                // replaces it.
                                if (item.Ping < sv.ping || sv.ping < 0)
                                    sv.ping = item.Ping;
                            }
                            else
                                bAllIsDone = false;
                        }

                        if (bAllIsDone == true)
                            break;

                        // Waits one frame and checks again, until every ping in this round is
                        // done.
                        yield return null;
                    }
                }
            }

            foreach (var item in Reseption.RcClient.Instance.Rc.GameServers)
            {
                Debug.Log("SV:" + item.name + " : " + item.ping);
            }

            // Called once the pings are stored, whichever branch ran.
            success.Invoke();
        }

        private IEnumerator CollectServersPing()
        {
            yield return CollectServersPing(this, () =>
            {
                if (!FromCustomGame)
                {
                    // Maps each server name to its ping; Dictionary.Add throws if two servers
                    // share a name.
                    var named = new Dictionary<string, int>();
                    foreach (var item in Reseption.RcClient.Instance.Rc.GameServers)
                    {
                        named.Add(item.name, item.ping);
                    }

                    Cl2Rc_UpdateGameServersInfo.SendRequest(Reseption.RcClient.Instance.Rc, named,
                        Responce_UpdateGameServersInfo);
                }
            });
        }

        private void Responce_UpdateGameServersInfo(IOperationHandler handler, EOpRet ret)
        {
            if (!FromCustomGame)
            {
                // Requests a match with the chosen vehicle and saves that choice to local storage;
                // this runs whatever return code the update reply carries.
                GameRequest.SendRequest(Reseption.RcClient.Instance.Rc, SelectedVehicle);
                Core.LocalStorage.Instance.m_selectedMech = SelectedVehicle;
                Core.LocalStorage.Instance.Save();
            }
        }

        public void OnCancelRequest()
        {
            // Cancelling just loads the MechAngar scene.
            Application.LoadLevel("MechAngar");
        }

        private void OnDestroy()
        {
            Core.Game.Instance.OnConnectingResult -= Game_OnConnectingResult;
            RcClient.Instance.Rc.OnRequestJoinGame -= OnRequestJoinGame;
        }

        private void Game_OnConnectingResult(bool bIsConnected)
        {
            Debug.Log("Game_OnConnectingResult LOAD_LEVEL:" + m_strLevelName + " - Connected:" + bIsConnected);

            // m_strLevelName is the level from the most recent join request.
            if (bIsConnected)
                Application.LoadLevel(m_strLevelName);
            else
            {
                // On failure, return to Start, log the level, connectivity, language and host,
                // then disconnect the client.
                Application.LoadLevel("Start");

                var details = new Dictionary<string, object>();
                details.Add("level", m_strLevelName);
                details.Add("internet", Application.internetReachability.ToString());
                details.Add("lang", Application.systemLanguage.ToString());
                if (Core.Game.Instance != null)
                    details.Add("host", Core.Game.Instance.Settings.ServerAddress);
                Fabric.Answers.Answers.LogCustom("LobbyDisconnect", details);

                if (RcClient.Instance != null)
                    RcClient.Instance.Disconnect();
            }
        }

        private void OnRequestJoinGame(string host, string level)
        {
            Debug.Log("OnRequestJoinGame LEVEL:" + level + "  HOST:" + host);

            // Stored here because the connection result arrives later, through
            // Game_OnConnectingResult.
            m_strLevelName = level;
            StartCoroutine(OnRequestJoinGameDelayed(host, level));
        }

        private IEnumerator OnRequestJoinGameDelayed(string host, string level)
        {
            // Two-second wait before connecting to the game host.
            yield return new WaitForSeconds(2.0f);

            var settings = new Core.GameSettings();
            settings.ServerAddress = host;
            settings.ApplicationName = "MMO";
            Core.Game.Instance.Init(settings);
        }

        private void Update()
        {
            if (FromCustomGame)
                return;

            var elapsed = DateTime.Now - m_startTime;
            // Shows the minutes and seconds of the elapsed time, zero-padded. The Minutes
            // component drops whole hours, so 75 seconds shows 01:15 and 61 minutes shows 01:00.
            if (elapsed.Minutes == 0)
                m_findGameTimer.text = "00";
            else if (elapsed.Minutes < 10)
                m_findGameTimer.text = "0" + elapsed.Minutes.ToString();
            else
                m_findGameTimer.text = elapsed.Minutes.ToString();

            if (elapsed.Seconds < 10)
                m_findGameTimer.text += ":0" + elapsed.Seconds.ToString();
            else
                m_findGameTimer.text += ":" + elapsed.Seconds.ToString();


        }

        #endregion
    }
}
