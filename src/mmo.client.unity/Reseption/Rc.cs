/*
 * Keeps the client's connection to the reception server and the account state it reports. Rc
 * extends Peer: OnLogin fills the account from the login answer, and the overridden OnEvent parses
 * each named server event and either updates state (group, golds, money, items) or passes it on
 * through a C# event. Question tasks go through a shared flag and a queue: while one counts as
 * shown, new ones are added to Tasks, and OnTaskAnswered reopens the path. Top5Info fetches the
 * experience ranking with an asynchronous request and caches it with the time it arrived.
 */
using System;
using System.Collections.Generic;
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Common.Operations;
using UnityEngine;

namespace MMO.Client.Unity.Reseption
{
    public enum ERcConnectState
    {
        Disconnected,
        Connecting,
        Connected,
    }

    public class GameServerInfo
    {
        public string name;
        public string connectionString;
        public int ping = -1;
    }

    public class Group
    {
        public GroupMember[] Members;
    }

    /// <summary>
    /// Рейтинг лучших игроков по опыту и место игрока в нём.
    /// </summary>
    public class Top5Info
    {
        /// <summary>
        /// Inited stays false until a Success response arrives, so the four ranking properties are
        /// null before then.
        /// </summary>
        public bool Inited { get; private set; }
        public float DataTime { get; private set; }
        public TopPlayerInfo[] Top5 { get; private set; }
        public TopPlayerInfo MyPos { get; private set; }
        public TopPlayerInfo RelativeTop { get; private set; }
        public TopPlayerInfo RelativeBottom { get; private set; }

        public event Action onUpdateData;

        /// <summary>
        /// Sends the request and returns at once. On a result other than Success the previous data
        /// and DataTime stay and onUpdateData is not raised. On Success all four fields are
        /// replaced, DataTime is stamped, Inited is set, and then subscribers are notified.
        /// </summary>
        public void TryUpdateData(Rc rc)
        {
            Cl2Rc_GetTop5.SendRequest(rc, (handler, ret) =>
            {
                if (ret != EOpRet.Success)
                    return;
                var data = (handler as Cl2Rc_GetTop5.Handler).Response;
                Top5 = data.m_top5;
                MyPos = data.m_myPos;
                RelativeTop = data.m_relativeTop;
                RelativeBottom = data.m_relativeBottom;
                // Time.time is seconds since the game started, so a response at 120.5 lets a
                // caller at 180.5 see data 60 seconds old.
                DataTime = Time.time;
                Inited = true;
                if (onUpdateData != null)
                    onUpdateData();
            });
        }
    }

    /// <summary>
    /// Соединение с сервером приёма (Reseption): аккаунт, группа, задания, серверы.
    /// </summary>
    public class Rc : Peer
    {
        /// <summary>
        /// True while a question task counts as on screen. While it is true, a QuestionTask event
        /// is added to Tasks instead of going to OnServerQuestionTask.
        /// </summary>
        bool m_bTaskShown;

        /// <summary>
        /// Set by the constructor, so each new Rc replaces the one reached through Instance.
        /// </summary>
        public static Rc Instance { get; private set; }

        public int AccountId { get; private set; }
        public string UserName { get; private set; }
        public int Golds { get; private set; }
        public int Money { get; private set; }
        public int Xp { get; private set; }
        public int SelectedVechicleId { get; private set; }
        public float LoginTime { get; private set; }
        public int AccountCreateSecondsTime { get; private set; }
        /// <summary>
        /// Replaced as a whole by OnAccountChanged, and only when the server sends a non-null list.
        /// </summary>
        public List<StaticData.item> Items = new List<StaticData.item>();
        public List<Rc2Cl_QuestionTask> Tasks = new List<Rc2Cl_QuestionTask>();
        public List<GameServerInfo> GameServers = new List<GameServerInfo>();
        public List<ClanInfo> TopClans = new List<ClanInfo>();
        public Top5Info Top5Info = new Top5Info();
        /// <summary>
        /// Null when the player is in no group. OnLogin clears it, and the ChangeGroupState event
        /// sets or clears it.
        /// </summary>
        public Group Group { get; private set; }

        public event Action<Rc2Cl_ChangeGroupState> OnChangeGroupState;
        public event Action<Rc2Cl_GroupRequest> OnGroupRequest;
        public event Action<Rc2Cl_QuestionTask> OnServerQuestionTask;
        public event Action<string, string> OnRequestJoinGame;

        public Rc()
        {
            Instance = this;
        }

        public void TryBuyVehicle(int iVehicleId, string strSkin, string strColor0, string strColor1,
            Action<IOperationHandler, EOpRet> callback)
        {
            // Inside Rc the bare name TryBuyVehicle means this method, so the operation class has
            // to be named in full.
            MMO.Client.Unity.Operations.TryBuyVehicle.SendRequest(this, iVehicleId, strSkin, strColor0, strColor1, callback);
        }

        /// <summary>
        /// Tasks never ends up null, because a missing list becomes an empty one. With two tasks in
        /// the login answer the flag becomes true, so a later QuestionTask event is queued as the
        /// third. A fresh Top5Info replaces the old one, and handlers attached to the old
        /// onUpdateData no longer hear updates. Golds, money and items come last through
        /// OnAccountChanged, since the login answer derives from AccountResponse.
        /// </summary>
        public void OnLogin(Rc2Cl_LoginResponse data)
        {
            AccountId = data.m_accountId;
            UserName = data.m_name;
            Xp = data.m_xp;
            SelectedVechicleId = data.m_selectedVehicleId;
            AccountCreateSecondsTime = data.m_accountCreateSeconds;
            LoginTime = Time.time;
            Tasks = data.m_tasks ?? new List<Rc2Cl_QuestionTask>();
            m_bTaskShown = Tasks.Count > 0;
            Group = null;
            Top5Info = new Top5Info();
            OnAccountChanged(data);
        }

        /// <summary>
        /// Ответ на задание отправлен: следующее покажут из очереди, если она не пуста.
        /// </summary>
        public void OnTaskAnswered()
        {
            // Does not remove anything from Tasks. With an empty queue the flag becomes false, so
            // the next server task goes straight to OnServerQuestionTask.
            m_bTaskShown = Tasks.Count > 0;
        }

        /// <summary>
        /// Called both at login and for the Account event. Golds and money are always overwritten,
        /// and a null item list keeps the current Items.
        /// </summary>
        public void OnAccountChanged(AccountResponse data)
        {
            Golds = data.m_golds;
            Money = data.m_money;
            if (data.m_items != null)
                Items = data.m_items;
        }

        /// <summary>
        /// Event names other than these five are ignored. Each C# event is raised only if it has a
        /// subscriber.
        /// </summary>
        protected override void OnEvent(string strName, string data)
        {
            switch (strName)
            {
                case "ChangeGroupState":
                    var state = Parse<Rc2Cl_ChangeGroupState>(data);
                    // m_state is an int checked against the enum. DeleteGroup clears Group, and
                    // every other value, None included, builds a new Group from the sent members.
                    Group = state.m_state == (int)EGroupStateCommand.DeleteGroup ? null : new Group { Members = state.m_members };
                    if (OnChangeGroupState != null) OnChangeGroupState(state);
                    break;
                case "GroupRequest":
                    if (OnGroupRequest != null) OnGroupRequest(Parse<Rc2Cl_GroupRequest>(data));
                    break;
                case "QuestionTask":
                    var task = Parse<Rc2Cl_QuestionTask>(data);
                    // The flag is set whether or not the task is shown. With no subscriber, the
                    // first task is queued and the flag still becomes true, so later tasks queue
                    // behind it.
                    bool bShow = OnServerQuestionTask != null && !m_bTaskShown;
                    m_bTaskShown = true;
                    if (bShow)
                        OnServerQuestionTask(task);
                    else
                        Tasks.Add(task);
                    break;
                case "RequestJoinGame":
                    var join = Parse<Rc2Cl_RequestJoinGame>(data);
                    if (OnRequestJoinGame != null) OnRequestJoinGame(join.m_host, join.m_level);
                    break;
                case "Account":
                    OnAccountChanged(Parse<AccountResponse>(data));
                    break;
            }
        }
    }
}
